namespace Zalvilix.Core;

/// <summary>
/// Byte-backed sources a password can come from, with Direct as the zero default.
/// </summary>
public enum PasswordInputSourceType : byte
{
    Direct = 0,
    Prompt = 1,
    EnvironmentVariable = 2,
    File = 3,
    StandardInput = 4
}
