using System.Security.Cryptography;
using System.Text;
using Zalvilix.Core;
using Zalvilix.Format;

namespace Zalvilix.Crypto;

/// <summary>
/// The integrity check is an HMAC-SHA256 keyed by the key material over the KeyId, the label and
/// the extensions, so a change to any of them, or to the material, fails Verify.
/// </summary>
public sealed class KeyFileIntegrityService
{
    public byte[] ComputeIntegrityCheck(KeyId keyId, byte[] keyMaterial, string? label, byte[]? extensions)
    {
        byte[] data = [.. keyId.ToByteArray(), .. Encoding.UTF8.GetBytes(label ?? string.Empty), .. extensions ?? []];
        return HMACSHA256.HashData(keyMaterial, data);
    }

    public bool Verify(EncKeyFileModel keyFile)
    {
        var variable = keyFile.VariableHeader;
        var expected = ComputeIntegrityCheck(variable.KeyId, variable.KeyMaterial, variable.KeyLabel, variable.HeaderExtensions);
        return CryptographicOperations.FixedTimeEquals(expected, variable.IntegrityCheck);
    }
}
