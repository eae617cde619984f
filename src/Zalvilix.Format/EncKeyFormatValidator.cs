/*
 * Checks raw key-file header bytes and a parsed key file's KeyId. The header check gathers every
 * failed field into one result instead of stopping at the first.
 */
using System.Buffers.Binary;
using Zalvilix.Core;

namespace Zalvilix.Format;

public static class EncKeyFormatValidator
{
    public static ValidationResult ValidateFixedHeader(ReadOnlySpan<byte> fixedHeaderBytes)
    {
        // A short buffer fails at once, before any field is read from it.
        if (fixedHeaderBytes.Length < EncKeyFixedHeader.FixedHeaderLength)
        {
            return ValidationResult.Failure("Fixed key header is shorter than 40 bytes.");
        }

        var errors = new List<string>();
        var magic = EncKeyFixedHeader.ReadMagic(fixedHeaderBytes);
        if (magic != EncKeyFixedHeader.MagicText)
        {
            errors.Add("Invalid .enckey magic.");
        }

        // Version and header length are little-endian 32-bit integers at offsets 8 and 12. The
        // header length field must equal the fixed header size itself.
        var version = BinaryPrimitives.ReadInt32LittleEndian(fixedHeaderBytes[8..12]);
        if (version != EncKeyFixedHeader.CurrentFormatVersion)
        {
            errors.Add("Unsupported .enckey format version.");
        }

        var headerLength = BinaryPrimitives.ReadInt32LittleEndian(fixedHeaderBytes[12..16]);
        if (headerLength != EncKeyFixedHeader.FixedHeaderLength)
        {
            errors.Add("Invalid .enckey header length.");
        }

        return errors.Count == 0 ? ValidationResult.Success() : ValidationResult.Failure(errors);
    }

    public static ValidationResult ValidateKeyIdMatch(KeyId expectedKeyId, EncKeyFileModel keyFileModel)
    {
        ArgumentNullException.ThrowIfNull(keyFileModel);
        // Compares using the KeyId equality operator, and a mismatch yields a single failure.
        return expectedKeyId == keyFileModel.VariableHeader.KeyId
            ? ValidationResult.Success()
            : ValidationResult.Failure("KeyId does not match the key file.");
    }
}
