/*
 * Checks the fixed header of an .enc stream for structure only. A buffer that is too short fails
 * at once. Otherwise the magic, the format version and the declared header length are each
 * compared, and every mismatch is collected, so one call can report several errors.
 */
using System.Buffers.Binary;
using Zalvilix.Core;

namespace Zalvilix.Format;

/// <summary>Structural validation for .enc format, without cryptography.</summary>
public static class EncFormatValidator
{
    /// <summary>Validate the fixed header fields.</summary>
    public static ValidationResult ValidateFixedHeader(ReadOnlySpan<byte> fixedHeaderBytes)
    {
        if (fixedHeaderBytes.Length < EncFixedHeader.FixedHeaderLength)
        {
            return ValidationResult.Failure("Fixed header is shorter than 80 bytes.");
        }

        List<string> errors = [];
        if (EncFixedHeader.ReadMagic(fixedHeaderBytes) != EncFixedHeader.MagicText) errors.Add("Invalid .enc magic.");
        // The version is a little-endian 32-bit integer at byte offset 8, and the header length
        // follows at offset 12.
        if (BinaryPrimitives.ReadInt32LittleEndian(fixedHeaderBytes.Slice(8, 4)) != EncFixedHeader.CurrentFormatVersion) errors.Add("Unsupported .enc format version.");
        if (BinaryPrimitives.ReadInt32LittleEndian(fixedHeaderBytes.Slice(12, 4)) != EncFixedHeader.FixedHeaderLength) errors.Add("Invalid .enc header length.");
        return errors.Count == 0 ? ValidationResult.Success() : ValidationResult.Failure(errors);
    }
}
