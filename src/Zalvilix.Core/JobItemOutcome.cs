namespace Zalvilix.Core;

/// <summary>
/// Byte-backed result of one job item, with Pending as the zero default value.
/// </summary>
public enum JobItemOutcome : byte
{
    Pending = 0,
    Succeeded = 1,
    Skipped = 2,
    Failed = 3,
    Cancelled = 4
}
