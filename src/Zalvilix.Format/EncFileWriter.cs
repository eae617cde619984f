/*
 * Serializes an encrypted-file model to a stream, after checking that every length in its fixed
 * header matches the data it describes. Fields are written back to back with no length prefixes or
 * terminators, so the fixed-header lengths are the only way to split them again.
 */
using Zalvilix.Core;

namespace Zalvilix.Format;

public sealed class EncFileWriter
{
    public void Write(Stream stream, EncFileModel model)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(model);

        // Any mismatch throws with all validator errors joined by "; ", before a single byte
        // reaches the stream.
        var validationResult = HeaderConsistencyValidator.Validate(model);
        if (!validationResult.IsValid)
        {
            throw new InvalidDataException(string.Join("; ", validationResult.Errors));
        }

        Span<byte> fixedHeaderBytes = stackalloc byte[EncFixedHeader.FixedHeaderLength];
        model.FixedHeader.Write(fixedHeaderBytes);
        stream.Write(fixedHeaderBytes);
        stream.Write(model.VariableHeader.Salt);
        stream.Write(model.VariableHeader.Nonce);
        WriteUtf8(stream, model.VariableHeader.OriginalName);
        WriteUtf8(stream, model.VariableHeader.OriginalExtension);

        // An absent KeyId writes no bytes, which the validator pairs with a KeyIdLength of zero.
        if (model.VariableHeader.KeyId is not null)
        {
            stream.Write(model.VariableHeader.KeyId.Value.ToByteArray());
        }

        stream.Write(model.VariableHeader.HeaderExtensions);
        stream.Write(model.Ciphertext);
        stream.Write(model.AuthTag);
    }

    internal static void WriteUtf8(Stream stream, string value)
    {
        // Null and empty strings write nothing, matching the zero length the validator expects for
        // them.
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        stream.Write(System.Text.Encoding.UTF8.GetBytes(value));
    }
}
