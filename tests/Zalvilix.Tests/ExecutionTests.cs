/*
 * Checks how item outcomes roll up into a job result, and runs compress, encrypt and decrypt jobs
 * through the engine to test overlap removal, cancellation bookkeeping, scripted overwrite answers
 * and key file placement.
 */
using Zalvilix.Core;
using Zalvilix.Execution;

namespace Zalvilix.Tests;

public sealed class ExecutionTests
{
    /// <summary>
    /// Every item is named x, so the path lists in a result can be counted but not told apart.
    /// </summary>
    private static JobItemResult Item(JobItemOutcome outcome, ZalvilixErrorCode code = ZalvilixErrorCode.None) => new("x", outcome, code);

    [Fact]
    public void JobOutcomeAndSummaryFollowTheItems()
    {
        var factory = new JobResultFactory();

        // One success, one failure and one skip give PartiallySucceeded with no job error code;
        // only the failed item lands in FailedPaths, and the skipped one does not.
        var mixed = factory.Create([Item(JobItemOutcome.Succeeded), Item(JobItemOutcome.Failed, ZalvilixErrorCode.InputNotFound), Item(JobItemOutcome.Skipped, ZalvilixErrorCode.OutputConflict)], TimeSpan.Zero);
        var failed = factory.Create([Item(JobItemOutcome.Failed, ZalvilixErrorCode.AuthenticationFailed)], TimeSpan.Zero);
        // The cancelled flag outweighs the items: a job whose only item succeeded still ends
        // Cancelled with OperationCancelled.
        var cancelled = factory.Create([Item(JobItemOutcome.Succeeded)], TimeSpan.Zero, cancelled: true);

        Assert.Equal((JobOutcome.PartiallySucceeded, ZalvilixErrorCode.None), (mixed.Outcome, mixed.ErrorCode));
        Assert.Equal((3, 1, 1, 1), (mixed.Summary.TotalItems, mixed.Summary.SucceededItems, mixed.Summary.FailedItems, mixed.Summary.SkippedItems));
        Assert.Equal(["x"], mixed.RetryPlan.FailedPaths);
        Assert.Equal((JobOutcome.Failed, ZalvilixErrorCode.AuthenticationFailed), (failed.Outcome, failed.ErrorCode));
        Assert.Equal((JobOutcome.Cancelled, ZalvilixErrorCode.OperationCancelled), (cancelled.Outcome, cancelled.ErrorCode));
    }
}

/// <summary>
/// Runs jobs through the engine as ZalvilixApplicationService.CreateDefault joins it, with requests
/// shaped as the desktop tabs build them.
/// </summary>
public sealed class EngineTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("zalvilix-engine-").FullName;
    /// <summary>
    /// The logger has no sinks, and the service is rebuilt for each test along with the instance.
    /// </summary>
    private readonly ZalvilixApplicationService _service = ZalvilixApplicationService.CreateDefault(new Zalvilix.Logging.CompositeLogger());

    public EngineTests()
    {
        Directory.CreateDirectory(Path("docs", "sub"));
        File.WriteAllText(Path("docs", "one.txt"), "one");
        File.WriteAllText(Path("docs", "sub", "two.txt"), "two");
        File.WriteAllText(Path("three.txt"), "three");
    }

    public void Dispose() => Directory.Delete(_root, recursive: true);

    private string Path(params string[] parts) => System.IO.Path.Combine([_root, .. parts]);

    /// <summary>
    /// The output is always a folder and the password comes as if typed in the desktop app; giving
    /// a key file path also turns on the last JobOptions flag.
    /// </summary>
    private JobRequest Request(CommandType command, IReadOnlyList<string> paths, string output, SecurityMode security = SecurityMode.Password, string? keyFile = null) => new(
        command,
        new JobTarget(paths, new OutputTarget(output, true), OriginalItemType.File),
        new JobOptions(security, (ProcessingMode)command, NameMode.RestoreOriginal, OverwriteMode.Ask, PasswordInputSource.Prompt("gui"), "correct horse", keyFile is null ? null : new FilePath(keyFile), keyFile is not null),
        DateTimeOffset.UtcNow);

    /// <summary>
    /// Hands back the scripted decisions in call order; a prompt beyond the list throws, so each
    /// test has to script every prompt it causes.
    /// </summary>
    private sealed class Answers(params OverwritePromptDecision[] decisions) : IOverwriteConfirmationService
    {
        private int _next;

        public Task<OverwritePromptDecision> ConfirmAsync(OverwritePromptRequest request, CancellationToken cancellationToken) => Task.FromResult(decisions[_next++]);
    }

    [Fact]
    public async Task AFolderAndFilesInsideItRunOnceAsTheFolder()
    {
        // Of the four inputs, docs/sub and both files lie inside docs, so only docs is compressed,
        // into one zip named after it.
        var result = await _service.ExecuteCompressAsync(Request(CommandType.Compress, [Path("docs"), Path("docs", "sub"), Path("docs", "sub", "two.txt"), Path("docs", "one.txt")], Path("zips")));

        Assert.Equal([Path("docs")], result.Items.Select(item => item.ItemName));
        Assert.Equal([Path("zips", "docs.zip")], Directory.GetFiles(Path("zips")));
    }

    [Fact]
    public async Task InputsThatNeverStartedAfterACancelAreUnprocessed()
    {
        string[] inputs = [Path("docs", "one.txt"), Path("docs", "sub"), Path("three.txt")];
        using var cancellation = new CancellationTokenSource();
        // The callback cancels once one item is reported complete; the test expects the first item
        // Succeeded and only the third input listed as unprocessed.
        var progress = new ProgressReporter(report => { if (report.CompletedItems == 1) cancellation.Cancel(); });

        var cancelled = await _service.ExecuteCompressAsync(Request(CommandType.Compress, inputs, Path("a")), progress, cancellation.Token);
        Directory.CreateDirectory(Path("b"));
        File.WriteAllText(Path("b", "sub.zip"), "taken");
        // Here b/sub.zip already exists, so the second input prompts, and the scripted Cancel
        // marks that item Cancelled and leaves the third one unprocessed.
        var declined = await _service.ExecuteCompressAsync(Request(CommandType.Compress, inputs, Path("b")), overwriteConfirmationService: new Answers(OverwritePromptDecision.Cancel));

        Assert.Equal((JobOutcome.Cancelled, JobItemOutcome.Succeeded), (cancelled.Outcome, cancelled.Items[0].Outcome));
        Assert.Equal([inputs[2]], cancelled.RetryPlan.UnprocessedPaths);
        Assert.Equal(JobItemOutcome.Cancelled, declined.Items[1].Outcome);
        Assert.Equal([inputs[2]], declined.RetryPlan.UnprocessedPaths);
    }

    [Fact]
    public async Task AKeyFileIsWrittenWhereKeyFilePathSaysAndDecryptTakesItFromThere()
    {
        var keyFile = Path("keys", "k.enckey");

        var encrypted = await _service.ExecuteEncryptAsync(Request(CommandType.Encrypt, [Path("docs", "one.txt")], Path("enc"), SecurityMode.PasswordAndKeyFile, keyFile));
        var decrypted = await _service.ExecuteDecryptAsync(Request(CommandType.Decrypt, [Path("enc", "one.txt.enc")], Path("plain"), SecurityMode.PasswordAndKeyFile, keyFile));

        Assert.Equal((JobOutcome.Succeeded, JobOutcome.Succeeded), (encrypted.Outcome, decrypted.Outcome));
        // Only the .enc is in the output folder, because the key file went to the given path
        // instead.
        Assert.Equal([Path("enc", "one.txt.enc")], Directory.GetFiles(Path("enc")));
        Assert.True(File.Exists(keyFile));
        Assert.Equal("one", File.ReadAllText(Path("plain", "one.txt")));

        // Replacing the .enc but keeping the key file leaves the earlier .enc as it was, and a key
        // file that cannot be written leaves no .enc behind.
        var earlier = File.ReadAllBytes(Path("enc", "one.txt.enc"));
        // Two prompts are scripted, Replace then Skip, and the test expects the item to end
        // Skipped with the earlier .enc bytes unchanged.
        var kept = await _service.ExecuteEncryptAsync(Request(CommandType.Encrypt, [Path("docs", "one.txt")], Path("enc"), SecurityMode.PasswordAndKeyFile, keyFile), overwriteConfirmationService: new Answers(OverwritePromptDecision.Replace, OverwritePromptDecision.Skip));
        // The key file path lies under three.txt, which is a file, so the key file cannot be
        // written.
        var unwritable = await _service.ExecuteEncryptAsync(Request(CommandType.Encrypt, [Path("docs", "one.txt")], Path("lost"), SecurityMode.PasswordAndKeyFile, Path("three.txt", "k.enckey")));

        Assert.Equal(JobItemOutcome.Skipped, kept.Items[0].Outcome);
        Assert.Equal(earlier, File.ReadAllBytes(Path("enc", "one.txt.enc")));
        Assert.Equal(JobOutcome.Failed, unwritable.Outcome);
        // Directory.GetFiles throws when the folder is missing, so this also requires that the
        // lost folder exists, just empty.
        Assert.Empty(Directory.GetFiles(Path("lost")));
    }
}
