/*
 * Runs a job: it validates the request, turns it into a plan, and picks the executor registered
 * for the plan's command. It calls that executor once per input path, in order, and collects one
 * result per input. Per-item exceptions become Failed or Cancelled items rather than stopping the
 * job. The exception is an overwrite Cancel, which ends the job and marks all later inputs
 * Pending. Elapsed time is measured only around the per-input loop.
 */
using Zalvilix.Core;
using Zalvilix.Logging;

namespace Zalvilix.Execution;

public sealed class JobExecutionEngine
{
    private readonly JobPlanner _jobPlanner;
    private readonly IReadOnlyDictionary<CommandType, IJobExecutor> _executors;
    private readonly JobResultFactory _jobResultFactory;
    private readonly ExecutionErrorMapper _errorMapper;
    private readonly ILogger _logger;

    public JobExecutionEngine(
        JobPlanner jobPlanner,
        IEnumerable<IJobExecutor> executors,
        JobResultFactory jobResultFactory,
        ExecutionErrorMapper errorMapper,
        ILogger logger)
    {
        _jobPlanner = jobPlanner;
        // ToDictionary throws if two executors report the same CommandType, so each command has
        // exactly one executor.
        _executors = executors.ToDictionary(executor => executor.CommandType);
        _jobResultFactory = jobResultFactory;
        _errorMapper = errorMapper;
        _logger = logger;
    }

    public async Task<JobResult> ExecuteAsync(
        JobRequest request,
        ProgressReporter? progressReporter = null,
        CancellationToken cancellationToken = default,
        IOverwriteConfirmationService? overwriteConfirmationService = null)
    {
        // A failed validation returns one Failed item per error message, with no timing and
        // without running anything.
        var validation = _jobPlanner.Validate(request);
        if (!validation.IsValid)
        {
            // Each error string fills both the item's path slot and its message, since no input
            // path applies.
            var invalidItems = validation.Errors
                .Select(error => new JobItemResult(error, JobItemOutcome.Failed, ZalvilixErrorCode.InvalidArgument, error))
                .ToArray();
            return _jobResultFactory.Create(invalidItems, TimeSpan.Zero, cancelled: false);
        }

        // The confirmation service is attached through a record copy, so the planner's plan itself
        // is not changed. A null service makes Ask behave like Skip.
        var plan = _jobPlanner.CreatePlan(request) with { OverwriteConfirmationService = overwriteConfirmationService };
        if (!_executors.TryGetValue(plan.CommandType, out var executor))
        {
            return _jobResultFactory.Create(
                [new JobItemResult(plan.CommandType.ToString(), JobItemOutcome.Failed, ZalvilixErrorCode.UnsupportedOperation, "Unsupported command.")],
                TimeSpan.Zero,
                cancelled: false);
        }

        // The clock starts after validation and executor lookup, so the early-return results above
        // report zero time.
        var started = DateTimeOffset.UtcNow;
        var items = new List<JobItemResult>(plan.InputPaths.Count);

        for (var i = 0; i < plan.InputPaths.Count; i++)
        {
            var inputPath = plan.InputPaths[i];
            // Once cancellation is seen, every remaining input is still recorded as Pending, so
            // the result keeps one item per input path and offers them for retry.
            if (cancellationToken.IsCancellationRequested)
            {
                items.Add(new JobItemResult(inputPath, JobItemOutcome.Pending, ZalvilixErrorCode.OperationCancelled, "Cancelled before execution."));
                continue;
            }

            // The index is zero-based and is reported before the item runs: with three inputs the
            // calls carry 0, 1 and 2, each with a total of 3.
            progressReporter?.Report(inputPath, i, plan.InputPaths.Count);

            try
            {
                // Skipped or Failed results returned by the executor are added as they are; only
                // thrown exceptions reach the handlers below.
                items.Add(await executor.ExecuteAsync(plan, inputPath, cancellationToken).ConfigureAwait(false));
            }
            catch (OverwriteCancelledException)
            {
                // A Cancel answer to an overwrite prompt ends the whole job. Every later input is
                // marked Pending and the result is flagged as cancelled.
                items.Add(new JobItemResult(inputPath, JobItemOutcome.Cancelled, ZalvilixErrorCode.OperationCancelled, "Cancelled by overwrite confirmation."));
                foreach (var remainingPath in plan.InputPaths.Skip(i + 1))
                {
                    items.Add(new JobItemResult(remainingPath, JobItemOutcome.Pending, ZalvilixErrorCode.OperationCancelled, "Cancelled before execution."));
                }

                return _jobResultFactory.Create(items, DateTimeOffset.UtcNow - started, cancelled: true);
            }
            catch (OperationCanceledException)
            {
                // This marks only the current item and the loop continues. If the token is set,
                // the check above then marks every remaining input Pending.
                items.Add(new JobItemResult(inputPath, JobItemOutcome.Cancelled, ZalvilixErrorCode.OperationCancelled, "Cancelled."));
            }
            catch (Exception exception)
            {
                _logger.Error("Execution failed.", exception, new Dictionary<string, string> { ["input"] = inputPath });
                // The mapper turns the exception into an error code, and the raw exception message
                // is kept as the item's message.
                items.Add(new JobItemResult(inputPath, JobItemOutcome.Failed, _errorMapper.Map(exception), exception.Message));
            }
        }

        // The cancelled flag is read from the token at the end, so it is true even when
        // cancellation arrived after the last item finished.
        return _jobResultFactory.Create(items, DateTimeOffset.UtcNow - started, cancelled: cancellationToken.IsCancellationRequested);
    }
}
