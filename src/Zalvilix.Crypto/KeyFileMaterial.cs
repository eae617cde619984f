/*
 * Builds a new key file's identity and secret: a 16-byte KeyId and 32 bytes of key material, drawn
 * from the injected random source, which a test can replace with a scripted one.
 */
using Zalvilix.Core;

namespace Zalvilix.Crypto;

public sealed class KeyIdGenerator
{
    private readonly IRandomBytesProvider _random;

    public KeyIdGenerator(IRandomBytesProvider random) => _random = random;

    public KeyId Generate() => KeyId.FromBytes(_random.GetBytes(KeyId.Length));
}

/// <summary>
/// A new key file's identity and the secret it adds to the password.
/// </summary>
public sealed record KeyFileMaterial(KeyId KeyId, byte[] KeyMaterial);

public sealed class KeyFileMaterialGenerator
{
    public const int KeyMaterialLength = 32;

    private readonly IRandomBytesProvider _random;
    private readonly KeyIdGenerator _keyIdGenerator;

    public KeyFileMaterialGenerator(IRandomBytesProvider random, KeyIdGenerator keyIdGenerator)
    {
        _random = random;
        _keyIdGenerator = keyIdGenerator;
    }

    /// <summary>
    /// The KeyId generator is called before the material is drawn, so a shared scripted source sees
    /// the two requests in that order.
    /// </summary>
    public KeyFileMaterial Generate() => new(_keyIdGenerator.Generate(), _random.GetBytes(KeyMaterialLength));
}
