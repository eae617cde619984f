/*
 * Reads an .enckey file into a model. The fixed header is read and validated first. Key id,
 * optional label, header extensions, key material and integrity check bytes are then read in that
 * order, using the lengths the fixed header declares. No key is derived and no integrity value is
 * checked.
 */
using System.Text;
using Zalvilix.Core;

namespace Zalvilix.Format;

/// <summary>Parser for .enckey files. It does not derive keys and does not verify integrity.</summary>
public sealed class EncKeyHeaderParser
{
    /// <summary>Parse a key file into a model.</summary>
    /// <param name="stream">Source stream.</param>
    /// <returns>Parsed key file model.</returns>
    public EncKeyFileModel Parse(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        var fixedBytes = EncFileReader.ReadExactly(stream, EncKeyFixedHeader.FixedHeaderLength);
        var validation = EncKeyFormatValidator.ValidateFixedHeader(fixedBytes);
        if (!validation.IsValid)
        {
            throw new InvalidDataException(string.Join("; ", validation.Errors));
        }

        var fixedHeader = EncKeyFixedHeader.Read(fixedBytes);
        // The key id is read unconditionally, with no zero-length shortcut as the .enc parser has.
        var keyId = KeyId.FromBytes(ReadField(stream, fixedHeader.KeyIdLength));
        string? label = fixedHeader.KeyLabelLength == 0 ? null : Encoding.UTF8.GetString(ReadField(stream, fixedHeader.KeyLabelLength));
        // The argument order fixes the read order: extensions, key material, then integrity check.
        var variable = new EncKeyVariableHeader(
            keyId,
            label,
            ReadField(stream, fixedHeader.HeaderExtensionsLength),
            ReadField(stream, fixedHeader.KeyMaterialLength),
            ReadField(stream, fixedHeader.IntegrityCheckLength));
        return new EncKeyFileModel(fixedHeader, variable);
    }

    private static byte[] ReadField(Stream stream, int length)
    {
        // Negative lengths always throw, and overlong ones throw only when the stream can seek.
        if (length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
        {
            throw new InvalidDataException("Header field length exceeds the available data.");
        }

        return EncFileReader.ReadExactly(stream, length);
    }
}
