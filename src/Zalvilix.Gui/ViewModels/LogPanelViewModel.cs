/*
 * Backs the log panel: it holds the displayed log entries and forwards the expanded/collapsed
 * state to a LogPanelStateController. That controller owns the flag, so the panel can be opened or
 * closed automatically from a job outcome.
 */
using Zalvilix.Core;
using Zalvilix.Gui.Infrastructure;
using Zalvilix.Gui.Services;
using Zalvilix.Gui.Models;
using Zalvilix.Logging;

namespace Zalvilix.Gui.ViewModels;

public sealed class LogPanelViewModel : ObservableObject
{
    private readonly LogPanelStateController _stateController;

    public ObservableRangeCollection<LogEntry> Entries { get; } = [];

    public LogPanelViewModel(LogPanelStateController stateController)
    {
        _stateController = stateController;
    }

    public bool IsExpanded
    {
        get => _stateController.IsExpanded;
        set
        {
            // The flag lives in the controller, so it is the single source that ApplyOutcome also
            // changes.
            _stateController.IsExpanded = value;
            RaisePropertyChanged();
        }
    }

    public void Sync(IEnumerable<LogEntry> entries)
    {
        // Replaces the whole list with the given entries in one Reset rather than appending.
        Entries.Reset(entries);
    }

    public void ApplyOutcome(JobOutcome outcome)
    {
        // The controller decides whether the outcome changes expansion, and the notification makes
        // the view re-read it.
        _stateController.ApplyOutcome(outcome);
        RaisePropertyChanged(nameof(IsExpanded));
    }
}
