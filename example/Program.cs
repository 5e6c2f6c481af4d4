// The start: a console host that does Unity's part. It builds Main Scene and the prefabs, runs
// frames, and turns typed commands (one a line, from standard input) into keys, mouse and clicks.
// It prints each change of an on-screen text with the time, and the game's Debug.Log lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fusion;
using TMPro;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The static state here lives across commands and is cleared only by Start.
/// </summary>
public static class Game
{
    /// <summary>
    /// The last text printed for each on-screen text. An inactive text counts as empty.
    /// </summary>
    static readonly Dictionary<TMP_Text, string> shown = new Dictionary<TMP_Text, string>();
    /// <summary>
    /// Index plus one is the peer number used by the peer commands.
    /// </summary>
    static readonly List<PlayerRef> peers = new List<PlayerRef>();
    /// <summary>
    /// Output goes through this delegate, so it can be replaced.
    /// </summary>
    public static Action<string> Print = Console.WriteLine;

    /// <summary>
    /// Commands are read until the game asks to quit or standard input ends.
    /// </summary>
    public static void Main()
    {
        EngineHost.Output = line => Print($"[{Time.time:0.00}] {line}");
        Start();
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            Do(line);
    }

    /// <summary>Clears the world, builds the prefabs and loads Main Scene.</summary>
    public static void Start()
    {
        // The world is reset before the prefabs are rebuilt, and the text and peer lists are
        // cleared so no entries point at objects of the old world.
        EngineHost.Reset();
        shown.Clear();
        peers.Clear();
        MainScene.Register();
        EngineHost.LoadScene("Main Scene");
        Frame();
    }

    /// <summary>
    /// Only changes are printed. On the first frame every active non-empty text prints, and a text
    /// that turns inactive prints its name with nothing after it.
    /// </summary>
    public static void Frame()
    {
        EngineHost.Step();
        foreach (TMP_Text text in EngineHost.FindAll<TMP_Text>())
        {
            string now = text.isActiveAndEnabled ? text.text : "";
            if ((shown.TryGetValue(text, out string before) ? before : "") != now)
                Print($"[{Time.time:0.00}] {text.name}: {now}");
            shown[text] = now;
        }
    }

    /// <summary>
    /// Frame count is seconds divided by the frame time, rounded up. The 1e-4 stops a quotient just
    /// above a whole number, such as 3.0000001, from giving one frame too many. Zero or negative
    /// seconds run no frames.
    /// </summary>
    public static void Run(float seconds)
    {
        for (int i = 0, n = (int)Math.Ceiling(seconds / EngineHost.FrameTime - 1e-4); i < n; i++)
            Frame();
    }

    /// <summary>
    /// Each command runs inside EngineHost.OnMainThread.
    /// </summary>
    public static void Do(string line) => EngineHost.OnMainThread(() => Command(line));

    static void Command(string line)
    {
        // Blank lines and lines starting with # do nothing.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return;
        switch (w[0])
        {
            case "type":
                TMP_InputField field = Field(w[1]);
                field.text = "";
                // Words after the field name are joined with single spaces, and the text is set
                // one character at a time.
                foreach (char c in string.Join(" ", w.Skip(2))) field.text += c;
                Frame();
                break;
            case "enter":
                // This invokes the input field's own onSubmit with its text, not the SubmitOnEnter
                // event.
                Field(w[1]).onSubmit.Invoke(Field(w[1]).text);
                Frame();
                break;
            case "click":
                // First throws if no active button has that name.
                Button button = EngineHost.FindAll<Button>().First(b => b.isActiveAndEnabled && b.name == w[1]);
                EventSystem.current.SetSelectedGameObject(button.gameObject);
                button.onClick.Invoke();
                Frame();
                break;
            case "press":
                EngineHost.Press(Key(w[1]));
                Frame();
                break;
            case "hold":
                // Keys are comma-separated. They are all held for the whole wait, with frames
                // running, and released afterwards.
                KeyCode[] keys = w[1].Split(',').Select(Key).ToArray();
                foreach (KeyCode k in keys) EngineHost.Hold(k, true);
                Run(Number(w[2]));
                foreach (KeyCode k in keys) EngineHost.Hold(k, false);
                break;
            case "look":
                EngineHost.MoveMouse(Number(w[1]), Number(w[2]));
                Frame();
                break;
            case "wait":
                Run(Number(w[1]));
                break;
            case "seed":
                UnityEngine.Random.InitState(int.Parse(w[1]));
                break;
            // This guarded case comes before the plain room case, so "room X end" ends the room
            // instead of opening it.
            case "room" when w.Length > 2 && w[2] == "end":
                NetworkRunner.EndRoom(w[1]);
                Frame();
                break;
            case "room":
                // Marks the code as open with no runner here, so a Join of it passes the
                // room-not-found check.
                NetworkRunner.OpenRoomElsewhere(w[1]);
                break;
            // The host check comes first, so every other peer case can call HostedRunner without a
            // null check.
            case "peer" when HostedRunner() == null:
                Print("host a room first: peer commands act on a hosted room");
                break;
            case "peer" when w[1] == "join":
                // Peers are numbered from 1 in join order.
                peers.Add(HostedRunner().JoinPeer());
                Print($"peer {peers.Count} joined");
                // Its machine sends its nickname once its character is spawned, as PlayerNickname.Start does there.
                if (w.Length > 2)
                    Peer(peers.Count).GetComponent<PlayerNickname>().RPC_SetName("Dr " + BasicSpawner.ToTitleCase(string.Join(" ", w.Skip(2))));
                // The frame lets the join and name change show in the printed texts.
                Frame();
                break;
            case "peer" when w[1] == "leave":
                // Peers leave no gap in the list, so later peers keep their numbers. An unknown
                // number throws.
                HostedRunner().LeavePeer(peers[int.Parse(w[2]) - 1]);
                Frame();
                break;
            case "peer" when w[1] == "move":
                // The x and z come from the command, and y is always 0.
                Peer(int.Parse(w[2])).GetComponent<NetworkCharacterController>().Teleport(new Vector3(Number(w[3]), 0, Number(w[4])));
                Frame();
                break;
            case "show":
                Show();
                break;
            default:
                Print("unknown command: " + line);
                break;
        }
    }

    /// <summary>The runner of the room this machine hosts, or null before one is hosted.</summary>
    static NetworkRunner HostedRunner()
    {
        // Null when no spawner exists or its runner is a client.
        NetworkRunner runner = BasicSpawner.Instance == null ? null : BasicSpawner.Instance.GetRunner();
        return runner != null && runner.IsServer ? runner : null;
    }

    /// <summary>A remote player's character: the network stand-in moves it as that player's machine would.</summary>
    public static PlayerMovement Peer(int number) =>
        EngineHost.FindAll<PlayerMovement>().First(p => p.Object.InputAuthority == peers[number - 1]);

    /// <summary>
    /// Null when no player has input authority on this machine.
    /// </summary>
    public static PlayerMovement LocalPlayer => EngineHost.FindAll<PlayerMovement>().FirstOrDefault(p => p.HasInputAuthority);

    static void Show()
    {
        foreach (TMP_Text text in EngineHost.FindAll<TMP_Text>().Where(t => t.isActiveAndEnabled && t.text != ""))
            Print($"text {text.name}: {text.text}");
        foreach (TMP_InputField field in EngineHost.FindAll<TMP_InputField>().Where(f => f.isActiveAndEnabled))
            Print($"field {field.name}: {field.text}");
        // A panel is listed when any object of that name is active in the hierarchy.
        foreach (string panel in new[] { "Menu Buttons", "Pause Menu", "Spectate Prompt", "Captured Panel" })
            if (EngineHost.FindAll<Transform>().Any(t => t.name == panel && t.gameObject.activeInHierarchy)) Print("panel " + panel);
        foreach (PlayerMovement p in EngineHost.FindAll<PlayerMovement>())
        {
            var carry = p.GetComponent<PlayerCarry>();
            Print($"player {p.Object.InputAuthority.PlayerId}{(p.HasInputAuthority ? " (you)" : "")} at {p.transform.position}" +
                  $"{(p.IsDead ? " dead" : "")}{(p.marked ? " marked" : "")}{(p.Hidden ? " hidden" : "")}" +
                  $"{(carry.IsCarrying() ? " carrying " + carry.GetHeldObject().name : "")}{(p.TorchEquipped ? " torch" + (p.FlashIsOn ? " on" : " off") : "")}");
        }
        AlienAI alien = EngineHost.FindAll<AlienAI>().FirstOrDefault();
        if (alien != null)
            Print($"alien at {alien.transform.position}{(AlienAI.IsHiding() ? " hiding" : " showing")}{(AlienAI.IsCaptured ? " captured" : "")}");
        if (VivoxService.Instance != null)
            Print($"voice {(VivoxService.Instance.IsLoggedIn ? "logged in as " + VivoxService.Instance.DisplayName : "not logged in")}, channels: {string.Join(", ", VivoxService.Instance.ActiveChannels.Keys)}");
    }

    /// <summary>
    /// Anything other than "name" selects the room field.
    /// </summary>
    static TMP_InputField Field(string which) =>
        EngineHost.FindAll<TMP_InputField>().First(f => f.name == (which == "name" ? "Name Field" : "Room Field"));

    /// <summary>
    /// Any name other than the aliases is parsed case-insensitively as a KeyCode, and an unknown
    /// name throws.
    /// </summary>
    static KeyCode Key(string name) => name.ToLowerInvariant() switch
    {
        "shift" => KeyCode.LeftShift,
        "mouse" or "fire" => KeyCode.Mouse0,
        "enter" => KeyCode.Return,
        _ => Enum.Parse<KeyCode>(name, true)
    };

    /// <summary>
    /// Invariant culture makes "1.5" parse the same under any locale.
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}
