namespace Zalvilix.Execution;

/// <summary>
/// Drops blank entries and trailing separators, so "docs/" and "docs" name the same input.
/// </summary>
public sealed class ExecutionNormalizer
{
    public IReadOnlyList<string> NormalizePaths(IEnumerable<string> paths) =>
        paths.Where(path => !string.IsNullOrWhiteSpace(path))
            .Select(path => Path.TrimEndingDirectorySeparator(path))
            .ToArray();
}

/// <summary>
/// Makes every path absolute. A path that does not exist is kept, so its executor reports it as
/// InputNotFound instead of the job succeeding on nothing.
/// </summary>
public sealed class TargetResolver
{
    public IReadOnlyList<string> ResolveFullPaths(IEnumerable<string> paths) =>
        paths.Select(Path.GetFullPath).ToArray();
}

/// <summary>
/// Keeps the first of each path, in order, and drops a path that lies inside another input, so a
/// folder and a file in it run once, as the folder.
/// </summary>
public sealed class DuplicateTargetResolver
{
    public IReadOnlyList<string> RemoveDuplicates(IEnumerable<string> paths)
    {
        var distinct = paths.Distinct(StringComparer.Ordinal).ToArray();
        return distinct.Where(path => !distinct.Any(other => path.StartsWith(other + Path.DirectorySeparatorChar, StringComparison.Ordinal))).ToArray();
    }
}
