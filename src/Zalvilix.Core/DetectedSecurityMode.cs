/*
 * Byte-backed security mode found in input, with Unknown as the zero default.
 */
namespace Zalvilix.Core;

public enum DetectedSecurityMode : byte
{
    Unknown = 0,
    Password = 1,
    PasswordAndKeyFile = 2
}
