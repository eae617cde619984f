namespace Zalvilix.Core;

/// <summary>
/// Byte-backed naming choices; the later members alias earlier values, so they compare equal.
/// </summary>
public enum NameMode : byte
{
    RestoreOriginal = 0,
    Suffix = 1,
    SuffixTimestamp = 2,
    Preserve = RestoreOriginal,
    Hide = Suffix,
    Custom = SuffixTimestamp
}
