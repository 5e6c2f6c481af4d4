/// <summary>
/// States of AlienAI's state machine.
/// </summary>
public enum AlienState
{
    Hide,
    Attack,
    Idle
}
