/*
 * Serializes and parses the 80-byte fixed header at the start of an encrypted file, mapping each
 * property to a fixed little-endian offset. Write and Read mirror one another field by field, so a
 * header that is written and then read back gives equal values. Any layout change must update both
 * methods and FixedHeaderLength together. ReadMagic returns the first 8 bytes on their own,
 * because Read checks neither the magic nor the version. Length fields such as SaltLength and
 * NonceLength record only sizes; the matching byte arrays and strings appear in EncVariableHeader.
 */
using System;
using System.Buffers.Binary;
using Zalvilix.Core;

namespace Zalvilix.Format;

public sealed record EncFixedHeader
{
    /// <summary>
    /// MagicText is eight characters including the trailing NUL, so its ASCII form exactly fills
    /// MagicLength bytes. ReadMagic also returns the NUL, so compare its result against MagicText
    /// as is.
    /// </summary>
    public const string MagicText = "SECUENC\0";
    public const int MagicLength = 8;
    public const int CurrentFormatVersion = 1;
    /// <summary>
    /// The last field, Reserved2, starts at offset 76 and is 4 bytes long, so it ends at 80, which
    /// matches this constant.
    /// </summary>
    public const int FixedHeaderLength = 80;

    public uint Flags { get; init; }
    /// <summary>
    /// The defaults of 1, 1 and 16 apply only to instances built in code. Read always replaces them
    /// with the values stored in the bytes.
    /// </summary>
    public ushort EncryptionAlgorithmId { get; init; } = 1;
    public ushort KdfAlgorithmId { get; init; } = 1;

    public SecurityMode SecurityMode { get; init; }
    public OriginalItemType OriginalType { get; init; }
    public ProcessingMode ProcessingMode { get; init; }
    public NameMode NameModeHint { get; init; }

    /// <summary>
    /// These lengths are stored as 16-bit values, so each is capped at 65535.
    /// </summary>
    public ushort SaltLength { get; init; }
    public ushort NonceLength { get; init; }
    public ushort AuthTagLength { get; init; } = 16;

    public int Argon2MemoryCostKb { get; init; }
    public int Argon2Iterations { get; init; }
    public int Argon2Parallelism { get; init; }

    public long PayloadLength { get; init; }
    public long CreatedAtUnixSeconds { get; init; }
    public int HeaderExtensionsLength { get; init; }
    public ushort OriginalNameLength { get; init; }
    public ushort OriginalExtensionLength { get; init; }
    public ushort KeyIdLength { get; init; }
    public int FormatVersion { get; init; } = CurrentFormatVersion;
    /// <summary>
    /// HeaderLength is a stored field, separate from FixedHeaderLength. Read takes it from offset
    /// 12 without comparing it to anything.
    /// </summary>
    public int HeaderLength { get; init; } = FixedHeaderLength;

    /// <summary>
    /// Reserved values are written and read back unchanged, so unknown bits survive a round trip.
    /// </summary>
    public ushort Reserved0 { get; init; }
    public ushort Reserved1 { get; init; }
    public int Reserved2 { get; init; }

    public void Write(Span<byte> destination)
    {
        // Only the first 80 bytes are written; any bytes after them in destination are left as
        // they were.
        if (destination.Length < FixedHeaderLength)
        {
            throw new ArgumentException("Destination buffer is too small.", nameof(destination));
        }

        // Zeroes the eight magic bytes before the ASCII encoder writes MagicText over them.
        destination[..MagicLength].Clear();
        System.Text.Encoding.ASCII.GetBytes(MagicText, destination[..MagicLength]);
        BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(8, 4), FormatVersion);
        BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(12, 4), HeaderLength);
        BinaryPrimitives.WriteUInt32LittleEndian(destination.Slice(16, 4), Flags);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(20, 2), EncryptionAlgorithmId);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(22, 2), KdfAlgorithmId);
        // Each enum is narrowed to one byte, so its underlying value must fit in 0-255.
        destination[24] = (byte)SecurityMode;
        destination[25] = (byte)OriginalType;
        destination[26] = (byte)ProcessingMode;
        destination[27] = (byte)NameModeHint;
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(28, 2), SaltLength);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(30, 2), NonceLength);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(32, 2), AuthTagLength);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(34, 2), Reserved0);
        BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(36, 4), Argon2MemoryCostKb);
        BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(40, 4), Argon2Iterations);
        BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(44, 4), Argon2Parallelism);
        BinaryPrimitives.WriteInt64LittleEndian(destination.Slice(48, 8), PayloadLength);
        BinaryPrimitives.WriteInt64LittleEndian(destination.Slice(56, 8), CreatedAtUnixSeconds);
        BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(64, 4), HeaderExtensionsLength);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(68, 2), OriginalNameLength);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(70, 2), OriginalExtensionLength);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(72, 2), KeyIdLength);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(74, 2), Reserved1);
        BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(76, 4), Reserved2);
    }

    public static EncFixedHeader Read(ReadOnlySpan<byte> source)
    {
        // Only the buffer size is checked here; the magic, version and enum values are not
        // validated.
        if (source.Length < FixedHeaderLength)
        {
            throw new ArgumentException("Source buffer is too small.", nameof(source));
        }

        return new EncFixedHeader
        {
            FormatVersion = BinaryPrimitives.ReadInt32LittleEndian(source.Slice(8, 4)),
            HeaderLength = BinaryPrimitives.ReadInt32LittleEndian(source.Slice(12, 4)),
            Flags = BinaryPrimitives.ReadUInt32LittleEndian(source.Slice(16, 4)),
            EncryptionAlgorithmId = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(20, 2)),
            KdfAlgorithmId = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(22, 2)),
            SecurityMode = (SecurityMode)source[24],
            OriginalType = (OriginalItemType)source[25],
            ProcessingMode = (ProcessingMode)source[26],
            NameModeHint = (NameMode)source[27],
            SaltLength = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(28, 2)),
            NonceLength = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(30, 2)),
            AuthTagLength = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(32, 2)),
            Reserved0 = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(34, 2)),
            Argon2MemoryCostKb = BinaryPrimitives.ReadInt32LittleEndian(source.Slice(36, 4)),
            Argon2Iterations = BinaryPrimitives.ReadInt32LittleEndian(source.Slice(40, 4)),
            Argon2Parallelism = BinaryPrimitives.ReadInt32LittleEndian(source.Slice(44, 4)),
            PayloadLength = BinaryPrimitives.ReadInt64LittleEndian(source.Slice(48, 8)),
            CreatedAtUnixSeconds = BinaryPrimitives.ReadInt64LittleEndian(source.Slice(56, 8)),
            HeaderExtensionsLength = BinaryPrimitives.ReadInt32LittleEndian(source.Slice(64, 4)),
            OriginalNameLength = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(68, 2)),
            OriginalExtensionLength = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(70, 2)),
            KeyIdLength = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(72, 2)),
            Reserved1 = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(74, 2)),
            Reserved2 = BinaryPrimitives.ReadInt32LittleEndian(source.Slice(76, 4))
        };
    }

    public static string ReadMagic(ReadOnlySpan<byte> source)
    {
        // Slicing throws if source has fewer than 8 bytes. With the ASCII encoding, bytes above
        // 0x7F decode as '?'.
        return System.Text.Encoding.ASCII.GetString(source[..MagicLength]);
    }
}
