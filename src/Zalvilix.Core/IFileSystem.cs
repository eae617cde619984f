/*
 * Abstracts file and directory existence checks and opening read or write streams behind typed
 * paths.
 */
namespace Zalvilix.Core;

public interface IFileSystem
{
    bool FileExists(FilePath path);

    bool DirectoryExists(DirectoryPath path);

    Stream OpenRead(FilePath path);

    Stream OpenWrite(FilePath path, bool overwrite);
}
