/*
 * Tests for the encrypted-file and key-file formats. Models are written to bytes and read back
 * unchanged, and headers whose fixed fields or declared lengths are wrong are refused. CreateModel
 * builds one consistent encrypted-file model, and Write turns it into bytes so each test can
 * reuse, corrupt or parse them.
 */
using System.Buffers.Binary;
using Zalvilix.Core;
using Zalvilix.Format;

namespace Zalvilix.Tests;

public sealed class FormatTests
{
    /// <summary>
    /// Every declared length in the fixed header matches its variable part: 16-byte salt, 12-byte
    /// nonce, ".txt" as 4, a 16-byte key id, 2 extension bytes, and a 5-byte ciphertext as
    /// PayloadLength. Tests that mismatch a length start from this valid state.
    /// </summary>
    private static EncFileModel CreateModel()
    {
        var keyId = KeyId.FromBytes(Enumerable.Range(1, 16).Select(i => (byte)i).ToArray());
        var fixedHeader = new EncFixedHeader
        {
            SecurityMode = SecurityMode.PasswordAndKeyFile,
            OriginalType = OriginalItemType.File,
            ProcessingMode = ProcessingMode.Encrypt,
            SaltLength = 16,
            NonceLength = 12,
            Argon2MemoryCostKb = 1024,
            Argon2Iterations = 2,
            Argon2Parallelism = 1,
            PayloadLength = 5,
            CreatedAtUnixSeconds = 1_700_000_000,
            HeaderExtensionsLength = 2,
            OriginalNameLength = 6,
            OriginalExtensionLength = 4,
            KeyIdLength = 16
        };
        // Slicing "résumé" to five characters leaves "résum", so the name keeps a non-ASCII
        // character that the round trip must preserve.
        var variableHeader = new EncVariableHeader(new byte[16], new byte[12], "résumé"[..5], ".txt", keyId, [7, 8]);
        return new EncFileModel(fixedHeader, variableHeader, [1, 2, 3, 4, 5], Enumerable.Repeat((byte)9, 16).ToArray());
    }

    private static byte[] Write(EncFileModel model)
    {
        using var stream = new MemoryStream();
        new EncFileWriter().Write(stream, model);
        return stream.ToArray();
    }

    [Fact]
    public void EncModelIsReadBackUnchanged()
    {
        var model = CreateModel();

        // The bytes come from Write, so this checks writer and reader together rather than each
        // against a fixed layout.
        var read = new EncFileReader().Read(new MemoryStream(Write(model)));

        // The fixed header is compared as one value, and the array parts field by field.
        Assert.Equal(model.FixedHeader, read.FixedHeader);
        Assert.Equal(model.VariableHeader.Salt, read.VariableHeader.Salt);
        Assert.Equal(model.VariableHeader.Nonce, read.VariableHeader.Nonce);
        Assert.Equal("résum", read.VariableHeader.OriginalName);
        Assert.Equal(".txt", read.VariableHeader.OriginalExtension);
        Assert.Equal(model.VariableHeader.KeyId, read.VariableHeader.KeyId);
        Assert.Equal(model.VariableHeader.HeaderExtensions, read.VariableHeader.HeaderExtensions);
        Assert.Equal(model.Ciphertext, read.Ciphertext);
        Assert.Equal(model.AuthTag, read.AuthTag);
    }

    [Fact]
    public void EncKeyModelIsReadBackUnchanged()
    {
        var keyId = KeyId.FromBytes(Enumerable.Range(100, 16).Select(i => (byte)i).ToArray());
        var model = new EncKeyFileModel(
            new EncKeyFixedHeader { CreatedAtUnixSeconds = 42, KeyMaterialLength = 32, KeyLabelLength = 5, IntegrityCheckLength = 32 },
            new EncKeyVariableHeader(keyId, "label", [], Enumerable.Repeat((byte)3, 32).ToArray(), Enumerable.Repeat((byte)4, 32).ToArray()));
        using var stream = new MemoryStream();
        new EncKeyFileWriter().Write(stream, model);

        var read = new EncKeyFileReader().Read(new MemoryStream(stream.ToArray()));

        Assert.Equal(model.FixedHeader, read.FixedHeader);
        Assert.Equal(keyId, read.VariableHeader.KeyId);
        Assert.Equal("label", read.VariableHeader.KeyLabel);
        Assert.Equal(model.VariableHeader.KeyMaterial, read.VariableHeader.KeyMaterial);
        Assert.Equal(model.VariableHeader.IntegrityCheck, read.VariableHeader.IntegrityCheck);
    }

    [Theory]
    [InlineData(0, "magic")]
    [InlineData(8, "version")]
    [InlineData(12, "header length")]
    public void ParsersRefuseAWrongFixedField(int offset, string expected)
    {
        var encBytes = Write(CreateModel());
        // Writes the little-endian value 2 over four bytes at the tested offset, so exactly one
        // fixed field is wrong and the rest of the header stays intact.
        BinaryPrimitives.WriteInt32LittleEndian(encBytes.AsSpan(offset, 4), 2);
        // A default key fixed header is written into a 40-byte buffer, so the same offset can be
        // corrupted in both formats.
        var keyBytes = new byte[40];
        new EncKeyFixedHeader().Write(keyBytes);
        BinaryPrimitives.WriteInt32LittleEndian(keyBytes.AsSpan(offset, 4), 2);

        var encError = Assert.Throws<InvalidDataException>(() => new EncHeaderParser().Parse(new MemoryStream(encBytes)));
        var keyError = Assert.Throws<InvalidDataException>(() => new EncKeyHeaderParser().Parse(new MemoryStream(keyBytes)));

        // Each parser must name the failing field, so one offset table covers both formats.
        Assert.Contains(expected, encError.Message);
        Assert.Contains(expected, keyError.Message);
    }

    [Fact]
    public void LengthMismatchIsRefused()
    {
        var model = CreateModel();
        // PayloadLength 6 disagrees with the 5-byte ciphertext, and KeyIdLength 0 disagrees with
        // the 16-byte key id, giving two separate errors.
        var mismatched = model with { FixedHeader = model.FixedHeader with { PayloadLength = 6, KeyIdLength = 0 } };

        var result = HeaderConsistencyValidator.Validate(mismatched);

        Assert.False(result.IsValid);
        // The errors must appear in this order, payload before key id.
        Assert.Equal(["Payload length mismatch.", "KeyId length mismatch."], result.Errors);
        // The writer refuses the same inconsistent model, so such a header cannot be written to
        // disk.
        Assert.Throws<InvalidDataException>(() => Write(mismatched));
    }
}
