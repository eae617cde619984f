/*
 * Thin wrappers over MessageBox, both owned by the given window. Confirm shows a Yes/No question
 * and returns true only for Yes, and ShowInfo shows an OK-only information box.
 */
using System.Windows;

namespace Zalvilix.Gui.Services;

public sealed class MessageDialogService
{
    public bool Confirm(Window owner, string message, string title = "JALVELIA")
    {
        return MessageBox.Show(
            owner,
            message,
            title,
            MessageBoxButton.YesNo,
            MessageBoxImage.Question) == MessageBoxResult.Yes;
    }

    public void ShowInfo(Window owner, string message, string title = "JALVELIA")
    {
        MessageBox.Show(owner, message, title, MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
