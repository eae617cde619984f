namespace Zalvilix.Core;

/// <summary>
/// Byte-backed modes matching DetectedSecurityMode's non-Unknown values; no zero member, so default
/// names none.
/// </summary>
public enum SecurityMode : byte
{
    Password = 1,
    PasswordAndKeyFile = 2
}
