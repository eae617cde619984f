namespace Zalvilix.Core;

/// <summary>
/// Byte-backed overall job result, with Unknown as the zero default value.
/// </summary>
public enum JobOutcome : byte
{
    Unknown = 0,
    Succeeded = 1,
    PartiallySucceeded = 2,
    Failed = 3,
    Cancelled = 4
}
