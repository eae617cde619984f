/*
 * Wraps the standard open, save and folder dialogs behind simple calls. Each returns the chosen
 * path or paths, or null or an empty list when the user cancels.
 */
using System.Windows.Forms;

namespace Zalvilix.Gui.Services;

public sealed class FileDialogService
{
    public IReadOnlyList<string> PickFiles(string title, string filter = "All files|*.*")
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = title,
            Multiselect = true,
            Filter = filter,
        };

        // ShowDialog returns bool?, so only an explicit true counts as confirmation; false and
        // null both yield an empty list.
        return dialog.ShowDialog() == true ? dialog.FileNames : Array.Empty<string>();
    }

    /// <summary>
    /// The folder dialog returns a single selection, so the list holds one path on OK and none
    /// otherwise.
    /// </summary>
    public IReadOnlyList<string> PickFolders(string title)
    {
        // The WinForms folder dialog is disposable, unlike the Microsoft.Win32 file dialogs, hence
        // the using declaration.
        using var dialog = new FolderBrowserDialog
        {
            Description = title,
            UseDescriptionForTitle = true,
            ShowNewFolderButton = true,
        };

        return dialog.ShowDialog() == DialogResult.OK ? [dialog.SelectedPath] : Array.Empty<string>();
    }

    public string? PickFolder(string title, string? initialPath = null)
    {
        // A blank initial path becomes an empty string, so the dialog opens at its own default
        // location.
        using var dialog = new FolderBrowserDialog
        {
            Description = title,
            UseDescriptionForTitle = true,
            ShowNewFolderButton = true,
            SelectedPath = string.IsNullOrWhiteSpace(initialPath)
                ? string.Empty
                : initialPath,
        };

        return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
    }

    public string? PickSaveFile(string title, string defaultExtension, string filter)
    {
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = title,
            DefaultExt = defaultExtension,
            Filter = filter,
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    public string? PickFile(string title, string filter = "All files|*.*")
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = title,
            Multiselect = false,
            Filter = filter,
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }
}
