using Zalvilix.Core;
using Zalvilix.Execution;

namespace Zalvilix.Tests;

public sealed class ExecutionTests
{
    private static JobItemResult Item(JobItemOutcome outcome, ZalvilixErrorCode code = ZalvilixErrorCode.None) => new("x", outcome, code);

    [Fact]
    public void JobOutcomeAndSummaryFollowTheItems()
    {
        var factory = new JobResultFactory();

        var mixed = factory.Create([Item(JobItemOutcome.Succeeded), Item(JobItemOutcome.Failed, ZalvilixErrorCode.InputNotFound), Item(JobItemOutcome.Skipped, ZalvilixErrorCode.OutputConflict)], TimeSpan.Zero);
        var failed = factory.Create([Item(JobItemOutcome.Failed, ZalvilixErrorCode.AuthenticationFailed)], TimeSpan.Zero);
        var cancelled = factory.Create([Item(JobItemOutcome.Succeeded)], TimeSpan.Zero, cancelled: true);

        Assert.Equal((JobOutcome.PartiallySucceeded, ZalvilixErrorCode.None), (mixed.Outcome, mixed.ErrorCode));
        Assert.Equal((3, 1, 1, 1), (mixed.Summary.TotalItems, mixed.Summary.SucceededItems, mixed.Summary.FailedItems, mixed.Summary.SkippedItems));
        Assert.Equal(["x"], mixed.RetryPlan.FailedPaths);
        Assert.Equal((JobOutcome.Failed, ZalvilixErrorCode.AuthenticationFailed), (failed.Outcome, failed.ErrorCode));
        Assert.Equal((JobOutcome.Cancelled, ZalvilixErrorCode.OperationCancelled), (cancelled.Outcome, cancelled.ErrorCode));
    }
}
