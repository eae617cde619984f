namespace Zalvilix.Gui.Models;

/// <summary>
/// Initial (0) is the state before anything has been added.
/// </summary>
public enum GuiExecutionState
{
    Initial,
    Editing,
    Ready,
    Running,
    CancelPending,
    Succeeded,
    PartiallySucceeded,
    Cancelled,
    Failed,
    RetryPreparing
}

public enum SettingsCategory
{
    General,
    Output,
    Logging
}

public sealed record ToastMessage(string Message, DateTimeOffset CreatedAtUtc);

/// <summary>
/// A choice shown by Label in a list and stored as Value.
/// </summary>
public sealed record SelectionOption<T>(string Label, T Value);
