/*
 * Cross-checks each length field in a fixed header against the actual size of the data it
 * describes, for both encrypted files and key files. Both writers call it before writing anything,
 * so the lengths on disk match the bytes that follow them. Every mismatch is collected, so one
 * result can report several errors.
 */
using System.Text;
using Zalvilix.Core;

namespace Zalvilix.Format;

public static class HeaderConsistencyValidator
{
    public static ValidationResult Validate(EncFileModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        var errors = new List<string>();

        if (model.FixedHeader.SaltLength != model.VariableHeader.Salt.Length)
        {
            errors.Add("Salt length mismatch.");
        }

        if (model.FixedHeader.NonceLength != model.VariableHeader.Nonce.Length)
        {
            errors.Add("Nonce length mismatch.");
        }

        if (model.FixedHeader.PayloadLength != model.Ciphertext.Length)
        {
            errors.Add("Payload length mismatch.");
        }

        if (model.FixedHeader.AuthTagLength != model.AuthTag.Length)
        {
            errors.Add("Auth tag length mismatch.");
        }

        // Names are compared by UTF-8 byte count, not character count. For example, "é" is one
        // char but two bytes, so its length field must be 2.
        if (model.FixedHeader.OriginalNameLength != GetUtf8Length(model.VariableHeader.OriginalName))
        {
            errors.Add("Original name length mismatch.");
        }

        if (model.FixedHeader.OriginalExtensionLength != GetUtf8Length(model.VariableHeader.OriginalExtension))
        {
            errors.Add("Original extension length mismatch.");
        }

        // A present KeyId must have KeyIdLength equal to KeyId.Length, and an absent one must have
        // zero.
        var expectedKeyIdLength = (ushort)(model.VariableHeader.KeyId.HasValue ? KeyId.Length : 0);
        if (model.FixedHeader.KeyIdLength != expectedKeyIdLength)
        {
            errors.Add("KeyId length mismatch.");
        }

        if (model.FixedHeader.HeaderExtensionsLength != model.VariableHeader.HeaderExtensions.Length)
        {
            errors.Add("Header extensions length mismatch.");
        }

        return errors.Count == 0 ? ValidationResult.Success() : ValidationResult.Failure(errors);
    }

    public static ValidationResult Validate(EncKeyFileModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        var errors = new List<string>();

        // A key file's KeyId is required, so only the full length is accepted here.
        if (model.FixedHeader.KeyIdLength != KeyId.Length)
        {
            errors.Add("KeyId length must be 16 bytes.");
        }

        if (model.FixedHeader.KeyMaterialLength != model.VariableHeader.KeyMaterial.Length)
        {
            errors.Add("Key material length mismatch.");
        }

        if (model.FixedHeader.HeaderExtensionsLength != model.VariableHeader.HeaderExtensions.Length)
        {
            errors.Add("Key header extensions length mismatch.");
        }

        if (model.FixedHeader.KeyLabelLength != GetUtf8Length(model.VariableHeader.KeyLabel))
        {
            errors.Add("Key label length mismatch.");
        }

        if (model.FixedHeader.IntegrityCheckLength != model.VariableHeader.IntegrityCheck.Length)
        {
            errors.Add("Integrity check length mismatch.");
        }

        return errors.Count == 0 ? ValidationResult.Success() : ValidationResult.Failure(errors);
    }

    private static ushort GetUtf8Length(string? value)
    {
        // Null and empty both count as zero bytes. The checked cast throws OverflowException for
        // text over 65535 UTF-8 bytes instead of truncating the count.
        return string.IsNullOrEmpty(value)
            ? (ushort)0
            : checked((ushort)Encoding.UTF8.GetByteCount(value));
    }
}
