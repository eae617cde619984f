namespace Zalvilix.Core;

/// <summary>
/// Byte-backed overwrite choices; Ask is zero, so an unset field reads as Ask.
/// </summary>
public enum OverwriteMode : byte
{
    Ask = 0,
    Skip = 1,
    Replace = 2,
    Fail = Ask,
    Overwrite = Replace,
    Rename = Skip
}
