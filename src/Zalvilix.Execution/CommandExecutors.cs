/*
 * Runs one input item per call for three commands, each executor reporting the CommandType it
 * serves and returning a JobItemResult. Decrypt parses the encrypted file, loads and checks a key
 * file when the header asks for one, derives the key with Argon2 settings read from the header and
 * decrypts with AES-GCM. It then either extracts the plaintext as a zip through a scoped temporary
 * workspace or writes it as a single file. Compress and extract wrap the zip services. Every path
 * resolves its destination and calls the base HandleOverwriteAsync first; a non-null result from
 * it is returned as-is.
 */
using Zalvilix.Archive;
using Zalvilix.Core;
using Zalvilix.Crypto;
using Zalvilix.Format;
using Zalvilix.Logging;

namespace Zalvilix.Execution;

public sealed class DecryptJobExecutor : JobExecutorBase, IJobExecutor
{
    private readonly FinalKeyDerivationService _finalKeyDerivationService;
    private readonly AesGcmDecryptionService _aesGcmDecryptionService;
    private readonly AadBuilder _aadBuilder;
    private readonly KeyFileIntegrityService _keyFileIntegrityService;
    private readonly ZipExtractionService _zipExtractionService;
    private readonly TemporaryWorkspaceService _workspaceService;

    public DecryptJobExecutor(
        FinalKeyDerivationService finalKeyDerivationService,
        AesGcmDecryptionService aesGcmDecryptionService,
        AadBuilder aadBuilder,
        KeyFileIntegrityService keyFileIntegrityService,
        ZipExtractionService zipExtractionService,
        TemporaryWorkspaceService workspaceService,
        ILogger logger)
        : base(logger)
    {
        _finalKeyDerivationService = finalKeyDerivationService;
        _aesGcmDecryptionService = aesGcmDecryptionService;
        _aadBuilder = aadBuilder;
        _keyFileIntegrityService = keyFileIntegrityService;
        _zipExtractionService = zipExtractionService;
        _workspaceService = workspaceService;
    }

    public CommandType CommandType => CommandType.Decrypt;

    /// <summary>
    /// Key file failures (integrity or KeyId) come back as Failed results, while a missing KeyId or
    /// an unresolvable key file throws. The whole plaintext is decrypted into memory before any
    /// destination or overwrite check runs.
    /// </summary>
    public async Task<JobItemResult> ExecuteAsync(JobPlan plan, string inputPath, CancellationToken cancellationToken)
    {
        await using var stream = File.OpenRead(inputPath);
        var model = new EncFileReader().Read(stream);
        // Stays empty in password-only mode and is still passed to DeriveFinalKey.
        byte[] keyMaterial = Array.Empty<byte>();

        if (model.FixedHeader.SecurityMode == SecurityMode.PasswordAndKeyFile)
        {
            var keyPath = ResolveKeyFilePath(plan, inputPath);
            await using var keyStream = File.OpenRead(keyPath);
            var keyFile = new EncKeyFileReader().Read(keyStream);

            if (!_keyFileIntegrityService.Verify(keyFile))
            {
                return new JobItemResult(inputPath, JobItemOutcome.Failed, ZalvilixErrorCode.IntegrityVerificationFailed, "Key file integrity check failed.");
            }

            // In key-file mode the encrypted file must carry a KeyId; without one the job throws
            // InvalidDataException instead of returning a Failed result.
            var keyId = model.VariableHeader.KeyId ?? throw new InvalidDataException("Missing KeyId.");
            var keyIdMatch = EncKeyFormatValidator.ValidateKeyIdMatch(keyId, keyFile);
            if (!keyIdMatch.IsValid)
            {
                return new JobItemResult(inputPath, JobItemOutcome.Failed, ZalvilixErrorCode.IntegrityVerificationFailed, "KeyId mismatch.");
            }

            keyMaterial = keyFile.VariableHeader.KeyMaterial;
        }

        // Memory, iteration and parallelism values come from the file's own fixed header; only the
        // key length is taken from Argon2Options.Default.
        var options = new Argon2Options(
            model.FixedHeader.Argon2MemoryCostKb,
            model.FixedHeader.Argon2Iterations,
            model.FixedHeader.Argon2Parallelism,
            Argon2Options.Default.KeyLength);

        var finalKey = _finalKeyDerivationService.DeriveFinalKey(
            model.FixedHeader.SecurityMode,
            plan.Options.PasswordValue.AsSpan(),
            model.VariableHeader.Salt,
            options,
            keyMaterial,
            model.VariableHeader.KeyId);

        // Both headers feed the AAD passed with the tag, so the header fields are bound into the
        // GCM check alongside the ciphertext.
        var aad = _aadBuilder.Build(model.FixedHeader, model.VariableHeader);
        var plaintext = _aesGcmDecryptionService.Decrypt(
            model.Ciphertext,
            model.AuthTag,
            finalKey,
            model.VariableHeader.Nonce,
            aad);

        // Protect mode or a directory original means the plaintext is a zip: it is staged as
        // payload.zip inside the workspace, then extracted. The overwrite check runs after
        // staging, so a declined overwrite leaves only the workspace copy.
        if (model.FixedHeader.ProcessingMode == ProcessingMode.Protect
            || model.FixedHeader.OriginalType == OriginalItemType.Directory)
        {
            return await _workspaceService.RunScopedAsync(async workspace =>
            {
                var tempZipPath = Path.Combine(workspace, "payload.zip");
                await WriteAllBytesAtomicallyAsync(tempZipPath, plaintext, cancellationToken).ConfigureAwait(false);

                var destination = ResolveDestinationDirectory(plan, inputPath, model);
                var overwriteResult = await HandleOverwriteAsync(inputPath, destination, plan, cancellationToken).ConfigureAwait(false);
                if (overwriteResult is not null)
                {
                    return overwriteResult;
                }

                await _zipExtractionService.ExtractArchiveAsync(tempZipPath, destination, cancellationToken).ConfigureAwait(false);
                return new JobItemResult(inputPath, JobItemOutcome.Succeeded, ZalvilixErrorCode.None, destination);
            }, "decrypt").ConfigureAwait(false);
        }

        // A plain file original is written straight to the resolved output path.
        var outputName = ResolveOutputFileName(plan, inputPath, model);
        var outputPath = ResolveOutputPath(plan, outputName);
        var overwrite = await HandleOverwriteAsync(inputPath, outputPath, plan, cancellationToken).ConfigureAwait(false);
        if (overwrite is not null)
        {
            return overwrite;
        }

        await WriteAllBytesAtomicallyAsync(outputPath, plaintext, cancellationToken).ConfigureAwait(false);
        return new JobItemResult(inputPath, JobItemOutcome.Succeeded, ZalvilixErrorCode.None, outputPath);
    }

    /// <summary>
    /// A configured key path is used only if the file exists; otherwise the lookup falls back to
    /// the directory of the encrypted file without reporting that the configured path was skipped.
    /// </summary>
    private static string ResolveKeyFilePath(JobPlan plan, string encPath)
    {
        if (plan.Options.KeyFilePath is { } configuredPath && File.Exists(configuredPath.Value))
        {
            return configuredPath.Value;
        }

        // GetFullPath lets a relative input resolve its directory. Example: "data/report.enc"
        // gives the candidate "<cwd>/data/report.enckey".
        var directory = Path.GetDirectoryName(Path.GetFullPath(encPath)) ?? Environment.CurrentDirectory;
        var stem = Path.GetFileNameWithoutExtension(encPath);
        var candidate = Path.Combine(directory, $"{stem}.enckey");
        if (File.Exists(candidate))
        {
            return candidate;
        }

        // Used only when neither the configured key file nor "<stem>.enckey" exists. The wildcard
        // matches any .enckey whose name starts with the stem, such as "report-old.enckey", and the
        // result must be unique: none throws FileNotFoundException naming the expected candidate,
        // two or more throw rather than pick one.
        var matches = Directory.GetFiles(directory, $"{stem}*.enckey", SearchOption.TopDirectoryOnly);
        return matches.Length switch
        {
            0 => throw new FileNotFoundException("Key file could not be resolved.", candidate),
            1 => matches[0],
            _ => throw new InvalidOperationException("Multiple candidate key files were found.")
        };
    }

    /// <summary>
    /// Example: OriginalName "report", OriginalExtension ".txt" and Suffix mode give
    /// "report_decrypted.txt". The extension is concatenated directly, so it must carry its own
    /// dot. An empty header name falls back to the input's stem.
    /// </summary>
    private static string ResolveOutputFileName(JobPlan plan, string inputPath, EncFileModel model)
    {
        var originalName = ToFileNameComponent(model.VariableHeader.OriginalName, Path.GetFileNameWithoutExtension(inputPath));
        var originalExtension = ToFileNameComponent(model.VariableHeader.OriginalExtension, string.Empty);

        return plan.Options.NameMode switch
        {
            NameMode.Suffix => originalName + "_decrypted" + originalExtension,
            NameMode.SuffixTimestamp => AppendTimestampSuffix(originalName, originalExtension),
            _ => originalName + originalExtension
        };
    }

    /// <summary>
    /// Path.GetFileName keeps only the last segment of the header value, so "dir/x.txt" becomes
    /// "x.txt". Null, empty, "." and ".." all yield the fallback.
    /// </summary>
    private static string ToFileNameComponent(string? value, string fallback)
    {
        var name = Path.GetFileName(value);
        return string.IsNullOrEmpty(name) || name is "." or ".." ? fallback : name;
    }

    /// <summary>
    /// When the target is a directory, or already exists as one, it is created if needed and the
    /// archive lands in a subfolder named after the original. Example: target "out" and name
    /// "photos" give "out/photos". Otherwise the target path itself is the extraction root.
    /// </summary>
    private static string ResolveDestinationDirectory(JobPlan plan, string inputPath, EncFileModel model)
    {
        var originalName = ToFileNameComponent(model.VariableHeader.OriginalName, Path.GetFileNameWithoutExtension(inputPath));
        if (plan.OutputTarget.IsDirectory || Directory.Exists(plan.OutputTarget.Path))
        {
            Directory.CreateDirectory(plan.OutputTarget.Path);
            return Path.Combine(plan.OutputTarget.Path, originalName);
        }

        return plan.OutputTarget.Path;
    }
}

public sealed class CompressJobExecutor : JobExecutorBase, IJobExecutor
{
    private readonly ArchiveNamingService _archiveNamingService;
    private readonly TemporaryWorkspaceService _workspaceService;
    private readonly ZipCompressionService _zipCompressionService;

    public CompressJobExecutor(
        ArchiveNamingService archiveNamingService,
        TemporaryWorkspaceService workspaceService,
        ZipCompressionService zipCompressionService,
        ILogger logger)
        : base(logger)
    {
        _archiveNamingService = archiveNamingService;
        _workspaceService = workspaceService;
        _zipCompressionService = zipCompressionService;
    }

    public CommandType CommandType => CommandType.Compress;

    /// <summary>
    /// The overwrite check runs before any workspace is created, so a declined overwrite does no
    /// archive work.
    /// </summary>
    public async Task<JobItemResult> ExecuteAsync(JobPlan plan, string inputPath, CancellationToken cancellationToken)
    {
        var archiveName = _archiveNamingService.BuildArchiveFileName(inputPath);
        // Only SuffixTimestamp changes the name: the archive's stem gets the timestamp suffix and
        // ".zip" is re-added. Every other NameMode uses the naming service's file name unchanged.
        var withTimestamp = plan.Options.NameMode == NameMode.SuffixTimestamp
            ? AppendTimestampSuffix(Path.GetFileNameWithoutExtension(archiveName), ".zip")
            : archiveName;
        var outputPath = ResolveOutputPath(plan, withTimestamp);

        var overwrite = await HandleOverwriteAsync(inputPath, outputPath, plan, cancellationToken).ConfigureAwait(false);
        if (overwrite is not null)
        {
            return overwrite;
        }

        return await _workspaceService.RunScopedAsync(async workspace =>
        {
            // A single-input set, with the workspace as scratch space and outputPath as the
            // archive target. The reported path is the one the compression service returns, not
            // outputPath.
            var request = new ArchiveInputSet(
                new[] { inputPath },
                workspace,
                outputPath,
                _archiveNamingService.BuildRootEntryName(inputPath),
                PreserveDirectoryStructure: true);

            var result = await _zipCompressionService.BuildArchiveAsync(request, cancellationToken).ConfigureAwait(false);
            return new JobItemResult(inputPath, JobItemOutcome.Succeeded, ZalvilixErrorCode.None, result.ArchivePath);
        }, "compress").ConfigureAwait(false);
    }
}

public sealed class ExtractJobExecutor : JobExecutorBase, IJobExecutor
{
    private readonly ZipExtractionService _zipExtractionService;

    public ExtractJobExecutor(ZipExtractionService zipExtractionService, ILogger logger)
        : base(logger)
    {
        _zipExtractionService = zipExtractionService;
    }

    public CommandType CommandType => CommandType.Extract;

    public async Task<JobItemResult> ExecuteAsync(JobPlan plan, string inputPath, CancellationToken cancellationToken)
    {
        // Example: input "backup.zip" with a directory target "out" extracts into "out/backup". A
        // target that is neither marked nor existing as a directory is used directly as the
        // extraction root.
        var outputDirectory = plan.OutputTarget.IsDirectory || Directory.Exists(plan.OutputTarget.Path)
            ? Path.Combine(plan.OutputTarget.Path, Path.GetFileNameWithoutExtension(inputPath))
            : plan.OutputTarget.Path;

        var overwrite = await HandleOverwriteAsync(inputPath, outputDirectory, plan, cancellationToken).ConfigureAwait(false);
        if (overwrite is not null)
        {
            return overwrite;
        }

        var result = await _zipExtractionService.ExtractArchiveAsync(inputPath, outputDirectory, cancellationToken).ConfigureAwait(false);
        // Reports the directory the extraction service returns rather than the computed
        // outputDirectory.
        return new JobItemResult(inputPath, JobItemOutcome.Succeeded, ZalvilixErrorCode.None, result.DestinationDirectory);
    }
}
