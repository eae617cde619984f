namespace Zalvilix.Core;

/// <summary>
/// Byte-backed operations matching CommandType's non-None values; no zero member, so
/// default(ProcessingMode) names none.
/// </summary>
public enum ProcessingMode : byte
{
    Encrypt = 1,
    Decrypt = 2,
    Compress = 3,
    Extract = 4,
    Protect = 5
}
