/*
 * Turns per-item job results into one job-level result and supports a run with progress and
 * cancellation helpers. JobResultFactory is the entry point. It passes the same item list to
 * ExecutionSummaryBuilder for counts and to RetryPlanBuilder, which joins the failed and pending
 * name lists, and then picks the job outcome and error code. ExecutionErrorMapper turns a caught
 * exception into the error code stored on an item.
 */
using System.Threading;
using Zalvilix.Core;

namespace Zalvilix.Execution;

/// <summary>
/// CompletedItems counts the items finished before CurrentItem started.
/// </summary>
public sealed record ExecutionProgress(string CurrentItem, int CompletedItems, int TotalItems);

public sealed class ProgressReporter
{
    /// <summary>
    /// Optional; when it is null, the null-conditional call in Report skips building the progress
    /// record and does nothing.
    /// </summary>
    private readonly Action<ExecutionProgress>? _callback;

    public ProgressReporter(Action<ExecutionProgress>? callback = null)
    {
        _callback = callback;
    }

    public void Report(string currentItem, int completedItems, int totalItems)
        => _callback?.Invoke(new ExecutionProgress(currentItem, completedItems, totalItems));
}

public sealed class CancellationCoordinator
{
    /// <summary>
    /// A token source cannot be reset, so once Cancel runs, Token and IsCancellationRequested stay
    /// cancelled for the rest of this instance's life.
    /// </summary>
    private readonly CancellationTokenSource _source = new();
    public CancellationToken Token => _source.Token;
    public bool IsCancellationRequested => _source.IsCancellationRequested;
    public void Cancel() => _source.Cancel();
}

public sealed class ExecutionSummaryBuilder
{
    public ExecutionSummary Build(IReadOnlyList<JobItemResult> items, TimeSpan duration)
    {
        // Each count is its own pass over items; outcomes Succeeded, Succeeded, Failed, Cancelled,
        // Pending give 2 succeeded, 1 failed and 2 skipped out of 5.
        var succeeded = items.Count(item => item.Outcome == JobItemOutcome.Succeeded);
        var failed = items.Count(item => item.Outcome == JobItemOutcome.Failed);
        // Skipped, Cancelled and Pending items are all counted as skipped.
        var skipped = items.Count(item => item.Outcome is JobItemOutcome.Skipped or JobItemOutcome.Cancelled or JobItemOutcome.Pending);
        return new ExecutionSummary(items.Count, succeeded, failed, skipped, duration);
    }
}

public sealed class FailedItemsRetryBuilder
{
    /// <summary>
    /// ToArray runs the query once, so the returned names are a fixed snapshot in input order.
    /// </summary>
    public IReadOnlyList<string> Build(IReadOnlyList<JobItemResult> items)
        => items.Where(item => item.Outcome == JobItemOutcome.Failed).Select(item => item.ItemName).ToArray();
}

public sealed class UnprocessedItemsRetryBuilder
{
    /// <summary>
    /// Same shape as the failed-items builder, but it selects Pending outcomes.
    /// </summary>
    public IReadOnlyList<string> Build(IReadOnlyList<JobItemResult> items)
        => items.Where(item => item.Outcome == JobItemOutcome.Pending).Select(item => item.ItemName).ToArray();
}

public sealed class RetryPlanBuilder
{
    private readonly FailedItemsRetryBuilder _failedItemsRetryBuilder = new();
    private readonly UnprocessedItemsRetryBuilder _unprocessedItemsRetryBuilder = new();

    /// <summary>
    /// Only Failed and Pending items are offered for retry. Cancelled items are counted as
    /// skipped but never retried.
    /// </summary>
    public RetryPlan Build(IReadOnlyList<JobItemResult> items)
    {
        var failed = _failedItemsRetryBuilder.Build(items);
        var unprocessed = _unprocessedItemsRetryBuilder.Build(items);
        // Outcomes Succeeded and Cancelled give no retry even though one item is counted as
        // skipped; any Failed or Pending item fills in 1, TimeSpan.Zero and the message, otherwise
        // 0 and two nulls.
        var isRetryRecommended = failed.Count > 0 || unprocessed.Count > 0;
        return new RetryPlan(isRetryRecommended, isRetryRecommended ? 1 : 0, isRetryRecommended ? TimeSpan.Zero : null, failed, unprocessed, isRetryRecommended ? "Retry without inheriting the password." : null);
    }
}

public sealed class ExecutionErrorMapper
{
    /// <summary>
    /// Arms are tried in order, so FileNotFoundException must come before IOException, its base
    /// type, or a missing input would map to FileSystemError; TaskCanceledException derives from
    /// OperationCanceledException and also maps to OperationCancelled.
    /// </summary>
    public ZalvilixErrorCode Map(Exception exception) => exception switch
    {
        OperationCanceledException => ZalvilixErrorCode.OperationCancelled,
        FileNotFoundException => ZalvilixErrorCode.InputNotFound,
        UnauthorizedAccessException => ZalvilixErrorCode.FileSystemError,
        InvalidDataException => ZalvilixErrorCode.InvalidFormat,
        System.Security.Cryptography.CryptographicException => ZalvilixErrorCode.AuthenticationFailed,
        IOException => ZalvilixErrorCode.FileSystemError,
        _ => ZalvilixErrorCode.AppUnexpectedFailure
    };
}

public sealed class JobResultFactory
{
    private readonly ExecutionSummaryBuilder _summaryBuilder = new();
    private readonly RetryPlanBuilder _retryPlanBuilder = new();

    /// <summary>
    /// Only the cancelled flag yields a Cancelled job; item outcomes alone never do.
    /// </summary>
    public JobResult Create(IReadOnlyList<JobItemResult> items, TimeSpan duration, bool cancelled = false)
    {
        var summary = _summaryBuilder.Build(items, duration);
        var retry = _retryPlanBuilder.Build(items);
        // Cancellation overrides every count. With 3 items and 2 succeeded, the outcome is
        // PartiallySucceeded. An empty list counts as Succeeded, because 0 equals 0.
        var outcome = cancelled
            ? JobOutcome.Cancelled
            : summary.SucceededItems == items.Count
                ? JobOutcome.Succeeded
                : summary.SucceededItems > 0 ? JobOutcome.PartiallySucceeded : JobOutcome.Failed;
        // A Failed job takes the code of the last item that has one, else AppUnexpectedFailure;
        // outcomes Skipped and Pending with no codes give Failed plus AppUnexpectedFailure, while
        // PartiallySucceeded still reports None.
        return new JobResult(
            outcome,
            summary,
            items,
            retry,
            outcome switch
            {
                JobOutcome.Succeeded => ZalvilixErrorCode.None,
                JobOutcome.PartiallySucceeded => ZalvilixErrorCode.None,
                JobOutcome.Cancelled => ZalvilixErrorCode.OperationCancelled,
                _ => items.LastOrDefault(item => item.ErrorCode != ZalvilixErrorCode.None)?.ErrorCode ?? ZalvilixErrorCode.AppUnexpectedFailure
            });
    }
}
