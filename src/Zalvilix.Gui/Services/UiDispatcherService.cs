/*
 * Runs an action on the application's UI dispatcher and returns an awaitable task.
 */
namespace Zalvilix.Gui.Services;

public sealed class UiDispatcherService
{
    public Task InvokeAsync(Action action)
        => System.Windows.Application.Current.Dispatcher.InvokeAsync(action).Task;
}
