/*
 * Shows a toast by adding it to an observable collection on the UI dispatcher, waiting, then
 * removing that same instance. The returned task completes only after the removal.
 */
using Zalvilix.Gui.Infrastructure;
using Zalvilix.Gui.Models;

namespace Zalvilix.Gui.Services;

public sealed class ToastNotificationService : ObservableObject
{
    private readonly ObservableRangeCollection<ToastMessage> _messages = new();

    public ObservableRangeCollection<ToastMessage> Messages => _messages;

    public async Task ShowAsync(string message, int durationMilliseconds = 2500)
    {
        // Each call creates its own toast, so overlapping calls show several toasts at once.
        var toast = new ToastMessage(message, DateTimeOffset.UtcNow);
        System.Windows.Application.Current.Dispatcher.Invoke(() => _messages.Add(toast));
        await Task.Delay(durationMilliseconds).ConfigureAwait(true);
        System.Windows.Application.Current.Dispatcher.Invoke(() => _messages.Remove(toast));
    }
}
