namespace Zalvilix.Core;

/// <summary>
/// There is no member for 0, so an unset value is not a named mode.
/// </summary>
public enum SecurityMode : byte
{
    Password = 1,
    PasswordAndKeyFile = 2,
    Standard = Password,
    Internal = Password,
    KeyFileRequired = PasswordAndKeyFile,
    PasswordKey = PasswordAndKeyFile,
    PasswordKeyFile = PasswordAndKeyFile,
    Mode2KeyFile = PasswordAndKeyFile
}
