namespace Zalvilix.Core;

/// <summary>
/// Byte-backed states of the main screen, with Idle as the zero default value.
/// </summary>
public enum MainScreenState : byte
{
    Idle = 0,
    Configuring = 1,
    Running = 2,
    Completed = 3,
    Error = 4
}
