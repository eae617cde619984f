using System.Security.Cryptography;
using System.Text;
using Konscious.Security.Cryptography;
using Zalvilix.Core;

namespace Zalvilix.Crypto;

/// <summary>
/// Argon2id cost parameters; they are stored in each .enc header so decryption repeats them.
/// </summary>
public sealed record Argon2Options(int MemoryCostKb, int Iterations, int Parallelism, int KeyLength)
{
    public static Argon2Options Default { get; } = new(19456, 2, 1, 32);
}

public sealed class Argon2KeyDeriver
{
    public byte[] DeriveKey(ReadOnlySpan<char> password, byte[] salt, Argon2Options options)
    {
        using var argon2 = new Argon2id(Encoding.UTF8.GetBytes(password.ToArray()))
        {
            Salt = salt,
            MemorySize = options.MemoryCostKb,
            Iterations = options.Iterations,
            DegreeOfParallelism = options.Parallelism
        };
        return argon2.GetBytes(options.KeyLength);
    }
}

public sealed class PasswordModeKeyDeriver
{
    private readonly Argon2KeyDeriver _argon2KeyDeriver;

    public PasswordModeKeyDeriver(Argon2KeyDeriver argon2KeyDeriver) => _argon2KeyDeriver = argon2KeyDeriver;

    public byte[] DeriveKey(ReadOnlySpan<char> password, byte[] salt, Argon2Options options) =>
        _argon2KeyDeriver.DeriveKey(password, salt, options);
}

/// <summary>
/// Combines the password key with the key file's material through HKDF-SHA256, with the KeyId as
/// context, so neither the password nor the key file alone gives the final key.
/// </summary>
public sealed class PasswordKeyFileModeKeyDeriver
{
    private readonly PasswordModeKeyDeriver _passwordModeKeyDeriver;

    public PasswordKeyFileModeKeyDeriver(PasswordModeKeyDeriver passwordModeKeyDeriver) => _passwordModeKeyDeriver = passwordModeKeyDeriver;

    public byte[] DeriveKey(ReadOnlySpan<char> password, byte[] salt, Argon2Options options, byte[] keyMaterial, KeyId keyId)
    {
        var passwordKey = _passwordModeKeyDeriver.DeriveKey(password, salt, options);
        return HKDF.DeriveKey(HashAlgorithmName.SHA256, [.. passwordKey, .. keyMaterial], options.KeyLength, salt, keyId.ToByteArray());
    }
}

public sealed class FinalKeyDerivationService
{
    private readonly PasswordModeKeyDeriver _passwordModeKeyDeriver;
    private readonly PasswordKeyFileModeKeyDeriver _passwordKeyFileModeKeyDeriver;

    public FinalKeyDerivationService(PasswordModeKeyDeriver passwordModeKeyDeriver, PasswordKeyFileModeKeyDeriver passwordKeyFileModeKeyDeriver)
    {
        _passwordModeKeyDeriver = passwordModeKeyDeriver;
        _passwordKeyFileModeKeyDeriver = passwordKeyFileModeKeyDeriver;
    }

    /// <summary>
    /// Key-file mode needs the key file's KeyId; any other mode uses the password alone.
    /// </summary>
    public byte[] DeriveFinalKey(SecurityMode securityMode, ReadOnlySpan<char> password, byte[] salt, Argon2Options options, byte[] keyMaterial, KeyId? keyId) =>
        securityMode == SecurityMode.PasswordAndKeyFile
            ? _passwordKeyFileModeKeyDeriver.DeriveKey(password, salt, options, keyMaterial, keyId ?? throw new InvalidDataException("Missing KeyId."))
            : _passwordModeKeyDeriver.DeriveKey(password, salt, options);
}
