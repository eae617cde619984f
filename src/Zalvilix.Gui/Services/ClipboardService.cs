/*
 * Copies text to the clipboard on the UI thread and can schedule a background clear after a delay.
 */
using System.Windows;

namespace Zalvilix.Gui.Services;

public sealed class ClipboardService
{
    private readonly UiDispatcherService _dispatcherService;

    public ClipboardService(UiDispatcherService dispatcherService)
    {
        _dispatcherService = dispatcherService;
    }

    public async Task CopyAsync(string text, int autoClearSeconds)
    {
        await _dispatcherService.InvokeAsync(() => Clipboard.SetText(text));
        if (autoClearSeconds <= 0)
        {
            return;
        }

        // This runs fire-and-forget, so CopyAsync completes as soon as the text is set, not after
        // the clear.
        _ = Task.Run(async () =>
        {
            await Task.Delay(TimeSpan.FromSeconds(autoClearSeconds)).ConfigureAwait(false);
            await _dispatcherService.InvokeAsync(() =>
            {
                // The clipboard is cleared only if it still holds this exact text, so anything
                // copied in the meantime survives.
                if (Clipboard.ContainsText() && Clipboard.GetText() == text)
                {
                    Clipboard.Clear();
                }
            }).ConfigureAwait(false);
        });
    }
}
