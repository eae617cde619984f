namespace Zalvilix.Archive;

/// <summary>
/// WorkingRoot holds the temporary archive while it is built; with PreserveDirectoryStructure the
/// entries go under RootEntryName.
/// </summary>
public sealed record ArchiveInputSet(
    IReadOnlyList<string> InputPaths,
    string WorkingRoot,
    string ArchivePath,
    string RootEntryName,
    bool PreserveDirectoryStructure);

public sealed record ArchiveBuildResult(string ArchivePath, IReadOnlyList<string> InputPaths, long Size);

public sealed record ArchiveExtractResult(string DestinationDirectory, IReadOnlyList<string> ExtractedFiles);
