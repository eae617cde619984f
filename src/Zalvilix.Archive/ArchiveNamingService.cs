/*
 * Derives two names from a source path: the zip file name from its last segment without extension,
 * and the root folder name used inside the archive, which keeps a file's extension.
 */
using System.IO;

namespace Zalvilix.Archive;

public sealed class ArchiveNamingService
{
    public string BuildArchiveFileName(string sourcePath)
    {
        var baseName = Directory.Exists(sourcePath) ? new DirectoryInfo(sourcePath).Name : Path.GetFileNameWithoutExtension(sourcePath);
        // A path whose last segment is empty, such as a missing path ending in a separator, falls
        // back to "archive.zip".
        if (string.IsNullOrWhiteSpace(baseName))
        {
            baseName = "archive";
        }

        return baseName + ".zip";
    }

    public string BuildRootEntryName(string sourcePath)
    {
        if (!Directory.Exists(sourcePath))
        {
            return Path.GetFileName(sourcePath);
        }

        return new DirectoryInfo(sourcePath).Name;
    }
}
