using System.Security.Cryptography;
using Zalvilix.Core;

namespace Zalvilix.Crypto;

/// <summary>
/// Random bytes from the operating system's cryptographic generator.
/// </summary>
public sealed class CryptoRandomService : IRandomBytesProvider
{
    public byte[] GetBytes(int length) => RandomNumberGenerator.GetBytes(length);
}
