/*
 * Serializes and parses a key file's 40-byte fixed header, with every multi-byte field
 * little-endian at a fixed offset. Write emits the magic and then each property in turn. Read
 * decodes the same offsets from byte 8 onward into a new record, so getting the magic takes a
 * separate ReadMagic call.
 */
using System;
using System.Buffers.Binary;
using System.Text;
using Zalvilix.Core;

namespace Zalvilix.Format;

public sealed record EncKeyFixedHeader
{
    public const string MagicText = "SECUKEY\0";
    public const int MagicLength = 8;
    public const int CurrentFormatVersion = 1;
    /// <summary>
    /// This is the sum of the field widths written below: 8 magic + 4 + 4 + 1 + 1 + 2 + 8 + six
    /// 2-byte fields (12) = 40.
    /// </summary>
    public const int FixedHeaderLength = 40;

    public byte KeyType { get; init; } = 1;
    public long CreatedAtUnixSeconds { get; init; }
    public ushort KeyMaterialLength { get; init; }
    public ushort HeaderExtensionsLength { get; init; }
    public ushort KeyLabelLength { get; init; }
    public ushort IntegrityCheckLength { get; init; } = 32;
    public ushort KeyIdLength { get; init; } = KeyId.Length;
    public int FormatVersion { get; init; } = CurrentFormatVersion;
    /// <summary>
    /// Defaults to the fixed header size of 40; a stored header may hold a different value, which
    /// Read returns unchanged.
    /// </summary>
    public int HeaderLength { get; init; } = FixedHeaderLength;
    public byte Reserved0 { get; init; }
    public ushort Reserved1 { get; init; }
    public ushort Reserved2 { get; init; }

    public void Write(Span<byte> destination)
    {
        // A longer buffer is accepted; only its first 40 bytes are written and the rest stay
        // untouched.
        if (destination.Length < FixedHeaderLength)
        {
            throw new ArgumentException("Destination buffer is too small.", nameof(destination));
        }

        // Zeroing first keeps any magic byte the encoder does not write at 0; MagicText's 8
        // characters, trailing NUL included, fill all 8 bytes.
        destination.Slice(0, MagicLength).Clear();
        _ = Encoding.ASCII.GetBytes(MagicText, destination.Slice(0, MagicLength));
        BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(8, 4), FormatVersion);
        BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(12, 4), HeaderLength);
        destination[16] = KeyType;
        destination[17] = Reserved0;
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(18, 2), Reserved1);
        // Offset 20 follows the 2-byte reserved field at 18, so this int64 covers bytes 20–27.
        BinaryPrimitives.WriteInt64LittleEndian(destination.Slice(20, 8), CreatedAtUnixSeconds);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(28, 2), KeyMaterialLength);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(30, 2), HeaderExtensionsLength);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(32, 2), KeyLabelLength);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(34, 2), IntegrityCheckLength);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(36, 2), KeyIdLength);
        BinaryPrimitives.WriteUInt16LittleEndian(destination.Slice(38, 2), Reserved2);
    }

    public static EncKeyFixedHeader Read(ReadOnlySpan<byte> source)
    {
        if (source.Length < FixedHeaderLength)
        {
            throw new ArgumentException("Source buffer is too small.", nameof(source));
        }

        // Bytes 0–7 are skipped here. All twelve properties are assigned, so initializer defaults
        // such as IntegrityCheckLength 32 are replaced by the stored values.
        return new EncKeyFixedHeader
        {
            FormatVersion = BinaryPrimitives.ReadInt32LittleEndian(source.Slice(8, 4)),
            HeaderLength = BinaryPrimitives.ReadInt32LittleEndian(source.Slice(12, 4)),
            KeyType = source[16],
            Reserved0 = source[17],
            Reserved1 = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(18, 2)),
            CreatedAtUnixSeconds = BinaryPrimitives.ReadInt64LittleEndian(source.Slice(20, 8)),
            KeyMaterialLength = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(28, 2)),
            HeaderExtensionsLength = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(30, 2)),
            KeyLabelLength = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(32, 2)),
            IntegrityCheckLength = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(34, 2)),
            KeyIdLength = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(36, 2)),
            Reserved2 = BinaryPrimitives.ReadUInt16LittleEndian(source.Slice(38, 2))
        };
    }

    /// <summary>
    /// Slice throws ArgumentOutOfRangeException when source is shorter than 8 bytes; ASCII decoding
    /// turns bytes above 0x7F into '?'.
    /// </summary>
    public static string ReadMagic(ReadOnlySpan<byte> source) => Encoding.ASCII.GetString(source.Slice(0, MagicLength));
}
