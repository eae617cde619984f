/*
 * Turns one plaintext file into an .enc output. It reads the whole file, picks the output name and
 * path, and checks for an existing output. It then derives a key from the password, plus freshly
 * generated key material in PasswordAndKeyFile mode, and seals the bytes with AES-GCM under a
 * header that is also passed in as associated data. The encrypted file and any key file are first
 * written under temporary names in their target directories and moved into place only when
 * complete. On any exception the temporary files are removed and the exception is rethrown, so the
 * engine records the failure.
 */
using Zalvilix.Core;
using Zalvilix.Crypto;
using Zalvilix.Format;
using Zalvilix.Logging;
using System.Text;

namespace Zalvilix.Execution;

/// <summary>
/// Encrypts a single file into the .enc format. In PasswordAndKeyFile mode it also writes a
/// matching .enckey file to the options' key file path, or beside it when none is given.
/// </summary>
public sealed class EncryptJobExecutor : JobExecutorBase, IJobExecutor
{
    private readonly IClock _clock;
    private readonly CryptoRandomService _randomService;
    private readonly FinalKeyDerivationService _finalKeyDerivationService;
    private readonly AesGcmEncryptionService _aesGcmEncryptionService;
    private readonly AadBuilder _aadBuilder;
    private readonly KeyFileMaterialGenerator _keyFileMaterialGenerator;
    private readonly KeyFileIntegrityService _keyFileIntegrityService;

    public EncryptJobExecutor(
        IClock clock,
        CryptoRandomService randomService,
        FinalKeyDerivationService finalKeyDerivationService,
        AesGcmEncryptionService aesGcmEncryptionService,
        AadBuilder aadBuilder,
        KeyFileMaterialGenerator keyFileMaterialGenerator,
        KeyFileIntegrityService keyFileIntegrityService,
        ILogger logger)
        : base(logger)
    {
        _clock = clock;
        _randomService = randomService;
        _finalKeyDerivationService = finalKeyDerivationService;
        _aesGcmEncryptionService = aesGcmEncryptionService;
        _aadBuilder = aadBuilder;
        _keyFileMaterialGenerator = keyFileMaterialGenerator;
        _keyFileIntegrityService = keyFileIntegrityService;
    }

    /// <summary>
    /// The engine keys its executor table by this value, so it must differ from every other
    /// executor's.
    /// </summary>
    public CommandType CommandType => CommandType.Encrypt;

    public async Task<JobItemResult> ExecuteAsync(JobPlan plan, string inputPath, CancellationToken cancellationToken)
    {
        // Directories are rejected up front with a Failed result rather than an exception, so the
        // engine records them as a normal item.
        if (Directory.Exists(inputPath))
        {
            return new JobItemResult(inputPath, JobItemOutcome.Failed, ZalvilixErrorCode.UnsupportedOperation, "Encrypt supports file inputs only. Use protect for directories.");
        }

        var plaintext = await ReadAllBytesAsync(inputPath, cancellationToken).ConfigureAwait(false);
        // Example: input report.pdf gives report.pdf.enc, or with SuffixTimestamp report.pdf_
        // followed by 14 UTC digits and then .enc. The full original file name, extension
        // included, is kept before the new suffix.
        var outputName = plan.Options.NameMode == NameMode.SuffixTimestamp
            ? AppendTimestampSuffix(Path.GetFileName(inputPath), ".enc")
            : Path.GetFileName(inputPath) + ".enc";
        // With a single input and a file target, the chosen name is ignored and the target path is
        // used as is.
        var outputPath = ResolveOutputPath(plan, outputName);

        // A non-null result means this item is skipped or failed; the plaintext already read is
        // dropped and nothing is written.
        var conflict = await HandleOverwriteAsync(inputPath, outputPath, plan, cancellationToken).ConfigureAwait(false);
        if (conflict is not null)
        {
            return conflict;
        }

        KeyId? keyId = null;
        var keyMaterial = Array.Empty<byte>();
        // In other modes keyId stays null and keyMaterial stays empty. The header then records a
        // zero KeyIdLength, and the key file step below does not run.
        if (plan.Options.SecurityMode == SecurityMode.PasswordAndKeyFile)
        {
            var generated = _keyFileMaterialGenerator.Generate();
            keyId = generated.KeyId;
            keyMaterial = generated.KeyMaterial;
        }

        // A fresh random salt and nonce are drawn for every file; 12 bytes is the usual AES-GCM
        // nonce size. Both lengths go into the header so a reader can split them back out.
        var salt = _randomService.GetBytes(16);
        var nonce = _randomService.GetBytes(12);
        var argon2Options = Argon2Options.Default;
        var finalKey = _finalKeyDerivationService.DeriveFinalKey(
            plan.Options.SecurityMode,
            plan.Options.PasswordValue.AsSpan(),
            salt,
            argon2Options,
            keyMaterial,
            keyId);

        // Every length field is a UTF-8 byte count, not a character count: for report.pdf,
        // OriginalNameLength is 6 (report) and OriginalExtensionLength is 4 (.pdf, dot included).
        // The Argon2 settings are stored so the key can later be re-derived at the same cost.
        var fixedHeader = new EncFixedHeader
        {
            SecurityMode = plan.Options.SecurityMode,
            OriginalType = OriginalItemType.File,
            ProcessingMode = plan.Options.ProcessingMode,
            NameModeHint = plan.Options.NameMode,
            SaltLength = (ushort)salt.Length,
            NonceLength = (ushort)nonce.Length,
            AuthTagLength = AesGcmEncryptionService.TagLength,
            Argon2MemoryCostKb = argon2Options.MemoryCostKb,
            Argon2Iterations = argon2Options.Iterations,
            Argon2Parallelism = argon2Options.Parallelism,
            PayloadLength = plaintext.Length,
            CreatedAtUnixSeconds = _clock.UtcNow.ToUnixTimeSeconds(),
            HeaderExtensionsLength = 0,
            OriginalNameLength = (ushort)Encoding.UTF8.GetByteCount(Path.GetFileNameWithoutExtension(inputPath)),
            OriginalExtensionLength = (ushort)Encoding.UTF8.GetByteCount(Path.GetExtension(inputPath)),
            KeyIdLength = (ushort)(keyId is null ? 0 : KeyId.Length)
        };

        var variableHeader = new EncVariableHeader(
            salt,
            nonce,
            Path.GetFileNameWithoutExtension(inputPath),
            Path.GetExtension(inputPath),
            keyId,
            HeaderExtensions: Array.Empty<byte>());

        // The AAD is built from both headers, so AES-GCM authenticates them together with the
        // ciphertext; header values must be final before this call.
        var aad = _aadBuilder.Build(fixedHeader, variableHeader);
        var encrypted = _aesGcmEncryptionService.Encrypt(plaintext, finalKey, nonce, aad);

        var fileModel = new EncFileModel(fixedHeader, variableHeader, encrypted.Ciphertext, encrypted.Tag);

        // The temporary file sits in the output's own directory, so the final File.Move is a
        // rename within that directory.
        var tempEncPath = CreateTempOutputPath(outputPath);
        string? tempKeyPath = null;
        try
        {
            await using (var stream = File.Create(tempEncPath))
            {
                new EncFileWriter().Write(stream, fileModel);
            }
            // The key file is written after the .enc bytes are on disk but before the .enc is
            // moved into place.
            if (plan.Options.SecurityMode == SecurityMode.PasswordAndKeyFile && keyId is not null)
            {
                // Without an explicit key file path, out/report.pdf.enc gives
                // out/report.pdf.enckey.
                var keyFilePath = plan.Options.KeyFilePath?.Value ?? Path.ChangeExtension(outputPath, ".enckey");
                // The key file goes through the same overwrite rules as the output. A Cancel
                // answer here throws out of the try, where the catch removes the temporary .enc.
                var keyConflict = await HandleOverwriteAsync(inputPath, keyFilePath, plan, cancellationToken).ConfigureAwait(false);
                if (keyConflict is not null)
                {
                    // If the key file may not be overwritten, the .enc is never moved into place,
                    // so no encrypted file is left whose key material was never saved.
                    DeleteFileIfExists(tempEncPath);
                    return keyConflict;
                }

                // The integrity check is computed from the key id, the key material and the label.
                // The label is the output name minus its last extension, for example report.pdf
                // for report.pdf.enc.
                var integrity = _keyFileIntegrityService.ComputeIntegrityCheck(
                    keyId.Value,
                    keyMaterial,
                    Path.GetFileNameWithoutExtension(outputPath),
                    extensions: default);

                var keyFileModel = new EncKeyFileModel(
                    new EncKeyFixedHeader
                    {
                        CreatedAtUnixSeconds = _clock.UtcNow.ToUnixTimeSeconds(),
                        KeyMaterialLength = (ushort)keyMaterial.Length,
                        HeaderExtensionsLength = 0,
                        KeyLabelLength = (ushort)Encoding.UTF8.GetByteCount(Path.GetFileNameWithoutExtension(outputPath)),
                        IntegrityCheckLength = (ushort)integrity.Length,
                        KeyIdLength = KeyId.Length
                    },
                    new EncKeyVariableHeader(keyId.Value, Path.GetFileNameWithoutExtension(outputPath), Array.Empty<byte>(), keyMaterial, integrity));

                // tempKeyPath is set before the file is created, so the catch can delete a partly
                // written key file.
                tempKeyPath = CreateTempOutputPath(keyFilePath);
                await using (var stream = File.Create(tempKeyPath))
                {
                    new EncKeyFileWriter().Write(stream, keyFileModel);
                    // The stream is closed explicitly so its handle is released before the move,
                    // which happens inside the same using block.
                    stream.Close();
                    File.Move(tempKeyPath, keyFilePath, overwrite: true);
                }
            }

            // The .enc file is moved into place only after its key file is written, so an output
            // never exists without its key file.
            File.Move(tempEncPath, outputPath, overwrite: true);
        }
        catch
        {
            // Cleanup runs for every exception, including cancellation and an overwrite Cancel.
            // The exception is rethrown unchanged for the engine to classify.
            DeleteFileIfExists(tempEncPath);
            if (tempKeyPath is not null)
            {
                DeleteFileIfExists(tempKeyPath);
            }
            throw;
        }
        Logger.Info("Encrypted item.", new Dictionary<string, string>
        {
            ["input"] = inputPath,
            ["output"] = outputPath
        });

        // On success the output path is carried in the result's message slot.
        return new JobItemResult(inputPath, JobItemOutcome.Succeeded, ZalvilixErrorCode.None, outputPath);
    }
}
