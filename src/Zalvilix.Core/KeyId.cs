namespace Zalvilix.Core;

/// <summary>
/// A 16-byte key identifier. It is held as a Guid so that == compares the bytes, and
/// ToByteArray gives back the exact bytes FromBytes took.
/// </summary>
public readonly record struct KeyId(Guid Value)
{
    public const int Length = 16;

    /// <summary>
    /// Throws ArgumentException unless exactly 16 bytes are given.
    /// </summary>
    public static KeyId FromBytes(byte[] bytes) => new(new Guid(bytes));

    public byte[] ToByteArray() => Value.ToByteArray();
}
