/*
 * Builds a zip archive from the files and directories in an ArchiveInputSet and extracts nothing.
 * BuildArchiveAsync writes the whole archive to a GUID-named temporary file under WorkingRoot,
 * calling AddInput once per input path, and moves it over ArchivePath only after every entry is
 * written. On any failure, including cancellation, the temporary file is removed and the exception
 * rethrown, so the target is replaced only by a finished archive.
 */
using System.IO;
using System.IO.Compression;

namespace Zalvilix.Archive;

public sealed class ZipCompressionService
{
    public async Task<ArchiveBuildResult> BuildArchiveAsync(
        ArchiveInputSet inputSet,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(inputSet);

        // Ensures the target's folder exists; if it has no parent folder (a filesystem root),
        // WorkingRoot is created instead.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(inputSet.ArchivePath)) ?? inputSet.WorkingRoot);
        var tempArchivePath = Path.Combine(inputSet.WorkingRoot, $"{Guid.NewGuid():N}.zip");

        try
        {
            await using (var stream = new FileStream(tempArchivePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: false))
            {
                foreach (var inputPath in inputSet.InputPaths)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Cancellation is checked between inputs only, so one large directory is not
                    // interrupted part-way.
                    AddInput(archive, inputPath, inputSet.PreserveDirectoryStructure, inputSet.RootEntryName);
                }
            }

            // Runs after the ZipArchive and stream are disposed, which is when the archive is
            // fully written to disk.
            File.Move(tempArchivePath, inputSet.ArchivePath, overwrite: true);

            var size = new FileInfo(inputSet.ArchivePath).Length;
            return new ArchiveBuildResult(inputSet.ArchivePath, inputSet.InputPaths, size);
        }
        catch
        {
            // Deletes a partial temporary archive so failed builds leave nothing in WorkingRoot.
            if (File.Exists(tempArchivePath))
            {
                File.Delete(tempArchivePath);
            }

            throw;
        }
    }

    /// <summary>
    /// Throws FileNotFoundException for a path that is neither a file nor a directory.
    /// </summary>
    private static void AddInput(ZipArchive archive, string inputPath, bool preserveDirectoryStructure, string rootEntryName)
    {
        if (File.Exists(inputPath))
        {
            // A file becomes one entry: "C:\in\a.txt" with root "docs" gives "docs/a.txt", or just
            // "a.txt" when structure is not preserved.
            var entryName = preserveDirectoryStructure
                ? Path.Combine(rootEntryName, Path.GetFileName(inputPath))
                : Path.GetFileName(inputPath);
            archive.CreateEntryFromFile(inputPath, NormalizeEntry(entryName), CompressionLevel.Optimal);
            return;
        }

        if (!Directory.Exists(inputPath))
        {
            throw new FileNotFoundException("Input path does not exist.", inputPath);
        }

        // Directory contents are added recursively with paths relative to the input folder, so
        // "C:\src\app\bin\x.dll" with root "app" becomes "app/bin/x.dll"; empty subfolders get no
        // entry.
        var root = preserveDirectoryStructure ? rootEntryName : string.Empty;

        foreach (var file in Directory.EnumerateFiles(inputPath, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(inputPath, file);
            var entryName = string.IsNullOrEmpty(root)
                ? relative
                : Path.Combine(root, relative);
            archive.CreateEntryFromFile(file, NormalizeEntry(entryName), CompressionLevel.Optimal);
        }
    }

    /// <summary>
    /// Zip entry names use forward slashes, so Windows separators are converted.
    /// </summary>
    private static string NormalizeEntry(string path) => path.Replace('\\', '/');
}
