/*
 * Shows a modal key file warning owned by the active window and reports true only when the dialog
 * returns true; a false or null result, such as closing it, counts as declined.
 */
using System.Threading;
using System.Linq;
using System.Windows;

namespace Zalvilix.Gui.Services;

public sealed class KeyFileWarningService : IKeyFileWarningService
{
    public Task<bool> ConfirmAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var dialog = new KeyFileWarningDialog
        {
            Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive),
        };

        return Task.FromResult(dialog.ShowDialog() == true);
    }
}
