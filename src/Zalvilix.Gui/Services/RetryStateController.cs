/*
 * Keeps the latest job's retry plan when it can be retried and sets it to null otherwise,
 * replacing any earlier plan.
 */
using Zalvilix.Core;
using Zalvilix.Gui.Infrastructure;

namespace Zalvilix.Gui.Services;

public sealed class RetryStateController : ObservableObject
{
    private RetryPlan? _lastRetryPlan;

    public RetryPlan? LastRetryPlan
    {
        get => _lastRetryPlan;
        private set => SetProperty(ref _lastRetryPlan, value);
    }

    public void Update(JobResult result)
    {
        LastRetryPlan = result.RetryPlan.CanRetry ? result.RetryPlan : null;
    }
}
