/*
 * Shared helpers for executors: choosing the output path, applying the overwrite policy, reading
 * whole files, and writing to a temporary file that is moved into place only when finished. Apart
 * from the logger, every helper is static and keeps no state between items.
 */
using Zalvilix.Core;
using Zalvilix.Logging;

namespace Zalvilix.Execution;

public abstract class JobExecutorBase
{
    protected JobExecutorBase(ILogger logger)
    {
        Logger = logger;
    }

    protected ILogger Logger { get; }

    /// <summary>
    /// Uses the system clock in UTC at second precision, so two outputs with the same base name
    /// made within one second get the same name.
    /// </summary>
    protected static string AppendTimestampSuffix(string baseName, string extension)
    {
        return $"{baseName}_{DateTime.UtcNow:yyyyMMddHHmmss}{extension}";
    }

    /// <summary>
    /// A directory target is used when the plan says so, when the path already exists as a
    /// directory, or when there is more than one input. Otherwise the target path is the output
    /// file itself and desiredFileName is ignored. Example: inputs a.txt and b.txt with target out
    /// give out/a.txt.enc and out/b.txt.enc.
    /// </summary>
    protected static string ResolveOutputPath(JobPlan plan, string desiredFileName)
    {
        var multipleItems = plan.InputPaths.Count > 1;
        if (plan.OutputTarget.IsDirectory || Directory.Exists(plan.OutputTarget.Path) || multipleItems)
        {
            Directory.CreateDirectory(plan.OutputTarget.Path);
            return Path.Combine(plan.OutputTarget.Path, desiredFileName);
        }

        var parent = Path.GetDirectoryName(plan.OutputTarget.Path);
        if (!string.IsNullOrWhiteSpace(parent))
        {
            Directory.CreateDirectory(parent);
        }

        return plan.OutputTarget.Path;
    }

    protected static async Task<JobItemResult?> HandleOverwriteAsync(
        string inputPath,
        string outputPath,
        JobPlan plan,
        CancellationToken cancellationToken)
    {
        // An existing directory at the output path also counts as a conflict. A null return means
        // the caller may write.
        if (!File.Exists(outputPath) && !Directory.Exists(outputPath))
        {
            return null;
        }

        switch (plan.Options.OverwriteMode)
        {
            case OverwriteMode.Replace:
                return null;
            case OverwriteMode.Skip:
                return new JobItemResult(inputPath, JobItemOutcome.Skipped, ZalvilixErrorCode.OutputConflict, "Output already exists.");
            // Ask with no confirmation service set behaves like Skip.
            case OverwriteMode.Ask:
                if (plan.OverwriteConfirmationService is null)
                {
                    return new JobItemResult(inputPath, JobItemOutcome.Skipped, ZalvilixErrorCode.OutputConflict, "Output already exists.");
                }

                // The job's cancellation token is passed on to the prompt.
                var decision = await plan.OverwriteConfirmationService.ConfirmAsync(
                    new OverwritePromptRequest(inputPath, outputPath, plan.CommandType),
                    cancellationToken).ConfigureAwait(false);

                return decision switch
                {
                    OverwritePromptDecision.Replace => null,
                    OverwritePromptDecision.Skip => new JobItemResult(inputPath, JobItemOutcome.Skipped, ZalvilixErrorCode.OutputConflict, "Output already exists."),
                    OverwritePromptDecision.Cancel => throw new OverwriteCancelledException(inputPath, outputPath),
                    _ => throw new InvalidOperationException("Unknown overwrite decision.")
                };
            default:
                return new JobItemResult(inputPath, JobItemOutcome.Failed, ZalvilixErrorCode.OutputConflict, "Unsupported overwrite mode.");
        }
    }

    protected static async Task<byte[]> ReadAllBytesAsync(string path, CancellationToken cancellationToken)
    {
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan);
        // The whole file goes into one array, so its length is limited to int.MaxValue bytes.
        if (stream.Length > int.MaxValue)
        {
            throw new IOException("File is too large for the current non-streaming format implementation.");
        }

        var buffer = new byte[stream.Length];
        var offset = 0;
        // ReadAsync may return fewer bytes than requested, so this loops until the buffer is full
        // or the stream reports its end.
        while (offset < buffer.Length)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(offset), cancellationToken).ConfigureAwait(false);
            if (read == 0)
            {
                break;
            }

            offset += read;
        }

        return buffer;
    }

    protected static string CreateTempOutputPath(string outputPath)
    {
        // GetFullPath gives relative names a directory. The current directory is used only when
        // there is no parent, as for a root path.
        var directory = Path.GetDirectoryName(Path.GetFullPath(outputPath)) ?? Environment.CurrentDirectory;
        Directory.CreateDirectory(directory);
        // The name starts with a dot and contains a new GUID, so concurrent writes to one
        // directory get distinct temporary names.
        return Path.Combine(directory, $".zalvilix-{Guid.NewGuid():N}.tmp");
    }

    /// <summary>
    /// Uses the same write-then-move pattern for callers that hold the bytes in memory. On failure
    /// the temporary file is deleted and the exception rethrown.
    /// </summary>
    protected static async Task WriteAllBytesAtomicallyAsync(string outputPath, ReadOnlyMemory<byte> bytes, CancellationToken cancellationToken)
    {
        var tempPath = CreateTempOutputPath(outputPath);
        try
        {
            await using (var stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None, 64 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan))
            {
                await stream.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
            }
            File.Move(tempPath, outputPath, overwrite: true);
        }
        catch
        {
            DeleteFileIfExists(tempPath);
            throw;
        }
    }

    protected static void DeleteFileIfExists(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    protected static void DeleteDirectoryIfExists(string path)
    {
        if (Directory.Exists(path))
        {
            // Deletes recursively, so all of the directory's contents are removed with it.
            Directory.Delete(path, recursive: true);
        }
    }
}
