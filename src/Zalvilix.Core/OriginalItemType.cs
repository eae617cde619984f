namespace Zalvilix.Core;

/// <summary>
/// Byte-backed kind of an original item, with Unknown as the zero default.
/// </summary>
public enum OriginalItemType : byte
{
    Unknown = 0,
    File = 1,
    Directory = 2
}
