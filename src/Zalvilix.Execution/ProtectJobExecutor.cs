/*
 * Protects one input by zipping it in a scoped temporary workspace and then encrypting that zip
 * through EncryptJobExecutor. The workspace service supplies the directory and runs the whole
 * sequence inside it. Compression is awaited before encryption reads the temporary archive.
 */
using System.Threading;
using Zalvilix.Archive;
using Zalvilix.Core;

namespace Zalvilix.Execution;

public sealed class ProtectJobExecutor : JobExecutorBase, IJobExecutor
{
    private readonly TemporaryWorkspaceService _workspaceService;
    private readonly ZipCompressionService _zipCompressionService;
    private readonly ArchiveNamingService _archiveNamingService;
    private readonly EncryptJobExecutor _encryptJobExecutor;

    public ProtectJobExecutor(
        TemporaryWorkspaceService workspaceService,
        ZipCompressionService zipCompressionService,
        ArchiveNamingService archiveNamingService,
        EncryptJobExecutor encryptJobExecutor,
        Zalvilix.Logging.ILogger logger)
        : base(logger)
    {
        _workspaceService = workspaceService;
        _zipCompressionService = zipCompressionService;
        _archiveNamingService = archiveNamingService;
        _encryptJobExecutor = encryptJobExecutor;
    }

    public CommandType CommandType => CommandType.Protect;

    public Task<JobItemResult> ExecuteAsync(JobPlan plan, string inputPath, CancellationToken cancellationToken)
        => _workspaceService.RunScopedAsync(async workspace =>
        {
            // The intermediate zip is named from the input path but placed in the workspace, not
            // beside the input.
            var tempZipPath = Path.Combine(workspace, _archiveNamingService.BuildArchiveFileName(inputPath));
            var archiveInput = new ArchiveInputSet([inputPath], workspace, tempZipPath, _archiveNamingService.BuildRootEntryName(inputPath), PreserveDirectoryStructure: true);
            await _zipCompressionService.BuildArchiveAsync(archiveInput, cancellationToken).ConfigureAwait(false);
            // The encrypt step receives a copy of the plan retagged as an Encrypt command in
            // Protect mode. The caller's plan is left unchanged.
            var archivePlan = plan with { CommandType = CommandType.Encrypt, Options = plan.Options with { ProcessingMode = ProcessingMode.Protect } };
            // The encrypt executor receives the temporary zip path in place of the original input.
            var result = await _encryptJobExecutor.ExecuteAsync(archivePlan, tempZipPath, cancellationToken).ConfigureAwait(false);
            // The encrypt result names the temporary zip, so restoring inputPath makes the summary
            // and the retry lists built from ItemName point back at the original input rather than
            // a workspace path.
            return result with { ItemName = inputPath };
        }, "protect");
}
