/*
 * Implements path operations with System.IO.Path, wrapping the string results back into path value
 * types.
 */
using System;
using System.IO;

namespace Zalvilix.Core
{
    public sealed class SystemPathService : IPathService
    {
        public FilePath Combine(DirectoryPath directory, string fileName)
        {
            return new FilePath(Path.Combine(
                directory.Value,
                fileName));
        }

        public DirectoryPath GetDirectory(FilePath path)
        {
            // A bare name such as "report.txt" gives an empty string and a root path gives null,
            // so both throw below.
            string? directory = Path.GetDirectoryName(path.Value);

            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new InvalidOperationException(
                    "The file path has no directory component.");
            }

            return new DirectoryPath(directory);
        }

        public string GetFileName(FilePath path)
        {
            return Path.GetFileName(path.Value);
        }

        public string GetExtension(FilePath path)
        {
            // The result keeps the leading dot, e.g. "data/a.txt" gives ".txt", and is empty when
            // there is no extension.
            return Path.GetExtension(path.Value);
        }
    }
}
