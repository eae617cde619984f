/*
 * Entry point for callers: each public Execute method passes its arguments unchanged to the single
 * execution engine. CreateDefault builds that engine together with its executors and the services
 * they share.
 */
using Zalvilix.Archive;
using Zalvilix.Core;
using Zalvilix.Crypto;
using Zalvilix.Logging;

namespace Zalvilix.Execution;

public sealed class ZalvilixApplicationService
{
    private readonly JobExecutionEngine _engine;

    public ZalvilixApplicationService(JobExecutionEngine engine)
    {
        _engine = engine;
    }

    /// <summary>
    /// All five methods forward identically. The executor that runs is chosen from the plan's
    /// command type, not from which of these methods was called.
    /// </summary>
    public Task<JobResult> ExecuteEncryptAsync(JobRequest request, ProgressReporter? progressReporter = null, CancellationToken cancellationToken = default, IOverwriteConfirmationService? overwriteConfirmationService = null) =>
        _engine.ExecuteAsync(request, progressReporter, cancellationToken, overwriteConfirmationService);

    public Task<JobResult> ExecuteDecryptAsync(JobRequest request, ProgressReporter? progressReporter = null, CancellationToken cancellationToken = default, IOverwriteConfirmationService? overwriteConfirmationService = null) =>
        _engine.ExecuteAsync(request, progressReporter, cancellationToken, overwriteConfirmationService);

    public Task<JobResult> ExecuteCompressAsync(JobRequest request, ProgressReporter? progressReporter = null, CancellationToken cancellationToken = default, IOverwriteConfirmationService? overwriteConfirmationService = null) =>
        _engine.ExecuteAsync(request, progressReporter, cancellationToken, overwriteConfirmationService);

    public Task<JobResult> ExecuteExtractAsync(JobRequest request, ProgressReporter? progressReporter = null, CancellationToken cancellationToken = default, IOverwriteConfirmationService? overwriteConfirmationService = null) =>
        _engine.ExecuteAsync(request, progressReporter, cancellationToken, overwriteConfirmationService);

    public Task<JobResult> ExecuteProtectAsync(JobRequest request, ProgressReporter? progressReporter = null, CancellationToken cancellationToken = default, IOverwriteConfirmationService? overwriteConfirmationService = null) =>
        _engine.ExecuteAsync(request, progressReporter, cancellationToken, overwriteConfirmationService);

    public static ZalvilixApplicationService CreateDefault(ILogger logger)
    {
        var clock = new SystemClock();
        var random = new CryptoRandomService();
        // One password deriver wraps Argon2 and is also passed into the key-file-mode deriver, so
        // both security modes build on the same instance.
        var passwordModeKeyDeriver = new PasswordModeKeyDeriver(new Argon2KeyDeriver());
        var finalKeyDerivationService = new FinalKeyDerivationService(passwordModeKeyDeriver, new PasswordKeyFileModeKeyDeriver(passwordModeKeyDeriver));
        var namingService = new ArchiveNamingService();
        var workspaceService = new TemporaryWorkspaceService();
        var compressionService = new ZipCompressionService();
        var extractionService = new ZipExtractionService();
        // The same random service feeds salts, nonces, key material and key ids.
        var keyIdGenerator = new KeyIdGenerator(random);
        // The encrypt executor is built once because it is also handed to the protect executor, so
        // both commands use one set of crypto services.
        var encryptJobExecutor = new EncryptJobExecutor(clock, random, finalKeyDerivationService, new AesGcmEncryptionService(), new AadBuilder(), new KeyFileMaterialGenerator(random, keyIdGenerator), new KeyFileIntegrityService(), logger);
        var executors = new IJobExecutor[]
        {
            encryptJobExecutor,
            new DecryptJobExecutor(finalKeyDerivationService, new AesGcmDecryptionService(), new AadBuilder(), new KeyFileIntegrityService(), extractionService, workspaceService, logger),
            new CompressJobExecutor(namingService, workspaceService, compressionService, logger),
            new ExtractJobExecutor(extractionService, logger),
            new ProtectJobExecutor(workspaceService, compressionService, namingService, encryptJobExecutor, logger)
        };

        // Each executor's CommandType must be distinct, or the engine constructor throws.
        var engine = new JobExecutionEngine(new JobPlanner(), executors, new JobResultFactory(), new ExecutionErrorMapper(), logger);
        return new ZalvilixApplicationService(engine);
    }
}
