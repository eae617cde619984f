namespace Zalvilix.Core;

/// <summary>
/// A file path kept as given; nothing here checks that it exists.
/// </summary>
public sealed record FilePath(string Value);

public sealed record DirectoryPath(string Value);

/// <summary>
/// IsDirectory marks the path as a folder that receives the outputs, rather than the output file
/// itself.
/// </summary>
public sealed record OutputTarget(string Path, bool IsDirectory);
