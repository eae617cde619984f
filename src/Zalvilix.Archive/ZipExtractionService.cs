/*
 * Extracts a zip archive into a destination directory by first unpacking every entry into a
 * temporary sibling folder, then deleting any existing destination and renaming the temporary
 * folder into its place. Each entry's resolved path is checked against the temporary root before
 * anything is written for it. The returned list holds the extracted file paths rewritten to point
 * under the final destination; on failure the temporary folder is deleted and the exception
 * rethrown.
 */
using System.IO;
using System.IO.Compression;

namespace Zalvilix.Archive;

public sealed class ZipExtractionService
{
    public async Task<ArchiveExtractResult> ExtractArchiveAsync(
        string archivePath,
        string destinationDirectory,
        CancellationToken cancellationToken = default)
    {
        if (!File.Exists(archivePath))
        {
            throw new FileNotFoundException("Archive file not found.", archivePath);
        }

        var destinationParent = Path.GetDirectoryName(Path.GetFullPath(destinationDirectory)) ?? destinationDirectory;
        Directory.CreateDirectory(destinationParent);

        // Placing the temporary folder beside the destination keeps both on one volume so the
        // final Directory.Move can succeed.
        var tempDestinationDirectory = Path.Combine(destinationParent, $".zalvilix-extract-{Guid.NewGuid():N}");
        var extractedFiles = new List<string>();

        try
        {
            Directory.CreateDirectory(tempDestinationDirectory);

            using (var archive = ZipFile.OpenRead(archivePath))
            {
                foreach (var entry in archive.Entries)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Resolving the combined path collapses ".." segments, so an entry such as
                    // "../x.txt" resolves outside the temporary root and fails the prefix check
                    // below, aborting the whole extraction.
                    var destination = Path.GetFullPath(Path.Combine(tempDestinationDirectory, entry.FullName));
                    var root = Path.GetFullPath(tempDestinationDirectory);
                    if (!destination.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException("Archive contains an invalid entry path.");
                    }

                    // An entry with an empty Name is a directory entry; it only creates the
                    // folder.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(destination);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                    entry.ExtractToFile(destination, overwrite: true);
                    extractedFiles.Add(destination);
                }

                // An existing destination is replaced wholesale, not merged with the archive's
                // contents.
                if (Directory.Exists(destinationDirectory))
                {
                    Directory.Delete(destinationDirectory, recursive: true);
                }

                Directory.Move(tempDestinationDirectory, destinationDirectory);
                // Rewrites each recorded path from the temporary folder to the destination as the
                // caller passed it.
                extractedFiles = extractedFiles
                    .Select(path => path.Replace(tempDestinationDirectory, destinationDirectory, StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }

            // All work above is synchronous; the result is only wrapped in a completed task.
            return await Task.FromResult(new ArchiveExtractResult(destinationDirectory, extractedFiles)).ConfigureAwait(false);
        }
        catch
        {
            // Removes partially extracted files.
            if (Directory.Exists(tempDestinationDirectory))
            {
                Directory.Delete(tempDestinationDirectory, recursive: true);
            }

            throw;
        }
    }
}
