using Zalvilix.Core;
using Zalvilix.Gui.Infrastructure;

namespace Zalvilix.Gui.Services;

public sealed class LogPanelStateController : ObservableObject
{
    private bool _isExpanded;

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }

    /// <summary>
    /// This only ever expands the panel. Succeeded leaves the current state unchanged.
    /// </summary>
    public void ApplyOutcome(JobOutcome outcome)
    {
        if (outcome == JobOutcome.PartiallySucceeded ||
            outcome == JobOutcome.Failed ||
            outcome == JobOutcome.Cancelled)
        {
            IsExpanded = true;
        }
    }
}
