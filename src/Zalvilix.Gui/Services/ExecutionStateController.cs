/*
 * Tracks the GUI's execution state as an observable property and derives IsRunning from it. When a
 * job finishes, its outcome is mapped to a terminal state.
 */
using Zalvilix.Core;
using Zalvilix.Gui.Infrastructure;
using Zalvilix.Gui.Models;

namespace Zalvilix.Gui.Services;

public sealed class ExecutionStateController : ObservableObject
{
    private GuiExecutionState _state;

    public GuiExecutionState State
    {
        get => _state;
        set => SetProperty(ref _state, value);
    }

    /// <summary>
    /// IsRunning is computed from State, so SetRunning, SetCancelPending and Complete raise its
    /// change notification by hand.
    /// </summary>
    public bool IsRunning => State is GuiExecutionState.Running or GuiExecutionState.CancelPending;

    /// <summary>
    /// Moves to Editing only from Ready; in any other state the call does nothing.
    /// </summary>
    public void SetEditing()
    {
        if (State == GuiExecutionState.Ready)
        {
            State = GuiExecutionState.Editing;
        }
    }

    public void SetReady()
    {
        State = GuiExecutionState.Ready;
    }

    public void SetRunning()
    {
        State = GuiExecutionState.Running;
        RaisePropertyChanged(nameof(IsRunning));
    }

    public void SetCancelPending()
    {
        State = GuiExecutionState.CancelPending;
        RaisePropertyChanged(nameof(IsRunning));
    }

    public void Complete(JobOutcome outcome)
    {
        // Any outcome other than the three listed, including Failed, maps to Failed.
        State = outcome switch
        {
            JobOutcome.Succeeded => GuiExecutionState.Succeeded,
            JobOutcome.PartiallySucceeded => GuiExecutionState.PartiallySucceeded,
            JobOutcome.Cancelled => GuiExecutionState.Cancelled,
            _ => GuiExecutionState.Failed,
        };
        RaisePropertyChanged(nameof(IsRunning));
    }
}
