/*
 * Opens folders and URLs through the shell's default handler. A file path opens its containing
 * folder, and blank input does nothing.
 */
using System.Diagnostics;
using System.IO;

namespace Zalvilix.Gui.Services;

public sealed class ShellOpenService
{
    public void OpenPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // When GetDirectoryName returns null, as for a root path, the path itself is opened.
        Process.Start(new ProcessStartInfo
        {
            FileName = Directory.Exists(path)
                ? path
                : Path.GetDirectoryName(path) ?? path,
            UseShellExecute = true,
        });
    }

    public void OpenUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true,
        });
    }
}
