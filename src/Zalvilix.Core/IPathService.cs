/*
 * Path operations on typed file and directory paths, kept behind an interface for substitution.
 */
namespace Zalvilix.Core;

public interface IPathService
{
    FilePath Combine(DirectoryPath directory, string fileName);

    DirectoryPath GetDirectory(FilePath path);

    string GetFileName(FilePath path);

    string GetExtension(FilePath path);
}
