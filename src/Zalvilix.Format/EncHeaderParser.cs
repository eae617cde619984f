/*
 * Reads a complete .enc header from a stream in a fixed order. The fixed part is read and
 * validated first, and its length fields then drive sequential reads of salt, nonce, original
 * name, original extension, optional key id and extension bytes. Tags and ciphertext are never
 * read, and malformed data surfaces as InvalidDataException.
 */
using System.Buffers.Binary;
using System.Text;
using Zalvilix.Core;

namespace Zalvilix.Format;

/// <summary>Parser for complete .enc headers. It does not verify tags or read ciphertext.</summary>
public sealed class EncHeaderParser
{
    /// <summary>Parse fixed and variable header parts.</summary>
    /// <param name="stream">Source stream.</param>
    /// <returns>Fixed and variable header data.</returns>
    public (EncFixedHeader FixedHeader, EncVariableHeader VariableHeader) Parse(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        var fixedBytes = EncFileReader.ReadExactly(stream, EncFixedHeader.FixedHeaderLength);
        var validation = EncFormatValidator.ValidateFixedHeader(fixedBytes);
        if (!validation.IsValid)
        {
            // All validator errors are joined with semicolons into one message.
            throw new InvalidDataException(string.Join("; ", validation.Errors));
        }

        var fixedHeader = EncFixedHeader.Read(fixedBytes);
        var salt = ReadField(stream, fixedHeader.SaltLength);
        var nonce = ReadField(stream, fixedHeader.NonceLength);
        var fileName = ReadUtf8(stream, fixedHeader.OriginalNameLength);
        var extension = ReadUtf8(stream, fixedHeader.OriginalExtensionLength);
        // A zero key id length yields null without consuming any bytes.
        var keyId = fixedHeader.KeyIdLength == 0 ? (KeyId?)null : KeyId.FromBytes(ReadField(stream, fixedHeader.KeyIdLength));
        var extensions = ReadField(stream, fixedHeader.HeaderExtensionsLength);
        var variable = new EncVariableHeader(salt, nonce, fileName, extension, keyId, extensions);
        return (fixedHeader, variable);
    }

    private static string? ReadUtf8(Stream stream, int length)
    {
        // A zero length gives null rather than an empty string.
        return length == 0 ? null : Encoding.UTF8.GetString(ReadField(stream, length));
    }

    private static byte[] ReadField(Stream stream, int length)
    {
        // On seekable streams, a length past the remaining bytes is rejected before reading: a
        // length of 40 with 30 bytes left throws. Non-seekable streams get only the negative check
        // here.
        if (length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
        {
            throw new InvalidDataException("Header field length exceeds the available data.");
        }

        return EncFileReader.ReadExactly(stream, length);
    }
}
