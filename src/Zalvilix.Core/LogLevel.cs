namespace Zalvilix.Core;

/// <summary>
/// Byte-backed log severity levels whose numeric values rise from 1 to 4.
/// </summary>
public enum LogLevel : byte
{
    Trace = 1,
    Debug = 1,
    Information = 2,
    Warning = 3,
    Error = 4,
    Critical = 4
}
