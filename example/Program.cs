// The start: a console host that does Unity's part (placeholder until the scene builder lands).
System.Console.WriteLine("Program: the game's scripts on engine stand-ins.");
