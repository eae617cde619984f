using System.Security.Cryptography;
using System.Text;
using Zalvilix.Format;

namespace Zalvilix.Crypto;

/// <summary>
/// The additional authenticated data is every header byte as the file stores it, so a change to
/// any header field fails authentication.
/// </summary>
public sealed class AadBuilder
{
    public byte[] Build(EncFixedHeader fixedHeader, EncVariableHeader variableHeader)
    {
        var fixedBytes = new byte[EncFixedHeader.FixedHeaderLength];
        fixedHeader.Write(fixedBytes);
        return
        [
            .. fixedBytes,
            .. variableHeader.Salt,
            .. variableHeader.Nonce,
            .. Encoding.UTF8.GetBytes(variableHeader.OriginalName ?? string.Empty),
            .. Encoding.UTF8.GetBytes(variableHeader.OriginalExtension ?? string.Empty),
            .. variableHeader.KeyId?.ToByteArray() ?? [],
            .. variableHeader.HeaderExtensions
        ];
    }
}

public sealed record AesGcmEncryptionResult(byte[] Ciphertext, byte[] Tag);

public sealed class AesGcmEncryptionService
{
    public const int TagLength = 16;

    public AesGcmEncryptionResult Encrypt(byte[] plaintext, byte[] key, byte[] nonce, byte[] aad)
    {
        var ciphertext = new byte[plaintext.Length];
        var tag = new byte[TagLength];
        using var aes = new AesGcm(key, TagLength);
        aes.Encrypt(nonce, plaintext, ciphertext, tag, aad);
        return new AesGcmEncryptionResult(ciphertext, tag);
    }
}

/// <summary>
/// A wrong key or any changed byte throws AuthenticationTagMismatchException, a
/// CryptographicException.
/// </summary>
public sealed class AesGcmDecryptionService
{
    public byte[] Decrypt(byte[] ciphertext, byte[] tag, byte[] key, byte[] nonce, byte[] aad)
    {
        var plaintext = new byte[ciphertext.Length];
        using var aes = new AesGcm(key, tag.Length);
        aes.Decrypt(nonce, ciphertext, tag, plaintext, aad);
        return plaintext;
    }
}
