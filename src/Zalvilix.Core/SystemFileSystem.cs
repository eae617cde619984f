/*
 * Implements the file-system abstraction directly on System.IO, unwrapping each path value into
 * its raw string.
 */
using System.IO;

namespace Zalvilix.Core
{
    public sealed class SystemFileSystem : IFileSystem
    {
        public bool FileExists(FilePath path)
        {
            return File.Exists(path.Value);
        }

        public bool DirectoryExists(DirectoryPath path)
        {
            return Directory.Exists(path.Value);
        }

        public Stream OpenRead(FilePath path)
        {
            // FileShare.Read allows other readers while the stream is open but blocks writers.
            return File.Open(
                path.Value,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read);
        }

        public Stream OpenWrite(FilePath path, bool overwrite)
        {
            // With overwrite false, CreateNew throws IOException if the file exists; Create
            // instead truncates it.
            FileMode mode = overwrite
                ? FileMode.Create
                : FileMode.CreateNew;

            return File.Open(
                path.Value,
                mode,
                FileAccess.Write,
                FileShare.None);
        }
    }
}
