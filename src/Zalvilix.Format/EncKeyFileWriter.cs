/*
 * Serializes a key-file model after validating it. It then writes the fixed header, KeyId, label,
 * extensions, key material and integrity check back to back, with no separators.
 */
using Zalvilix.Core;

namespace Zalvilix.Format;

public sealed class EncKeyFileWriter
{
    public void Write(Stream stream, EncKeyFileModel model)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(model);

        var validationResult = HeaderConsistencyValidator.Validate(model);
        if (!validationResult.IsValid)
        {
            throw new InvalidDataException(string.Join("; ", validationResult.Errors));
        }

        Span<byte> fixedHeaderBytes = stackalloc byte[EncKeyFixedHeader.FixedHeaderLength];
        model.FixedHeader.Write(fixedHeaderBytes);
        stream.Write(fixedHeaderBytes);
        // Here the KeyId is always written, unlike the optional KeyId of encrypted files. So the
        // validator requires KeyIdLength to equal KeyId.Length.
        stream.Write(model.VariableHeader.KeyId.ToByteArray());
        EncFileWriter.WriteUtf8(stream, model.VariableHeader.KeyLabel);
        stream.Write(model.VariableHeader.HeaderExtensions);
        stream.Write(model.VariableHeader.KeyMaterial);
        stream.Write(model.VariableHeader.IntegrityCheck);
    }
}
