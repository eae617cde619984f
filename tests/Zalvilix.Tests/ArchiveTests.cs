/*
 * Round-trips a folder through the zip builder and extractor, and checks that an entry whose path
 * climbs out of the destination is refused before anything is written.
 */
using System.IO.Compression;
using Zalvilix.Archive;

namespace Zalvilix.Tests;

public sealed class ArchiveTests : IDisposable
{
    /// <summary>
    /// Each test gets a fresh temporary folder, since xUnit builds a new instance per test, and
    /// Dispose removes it with everything inside.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("zalvilix-archive-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public async Task FolderIsZippedAndExtractedBack()
    {
        var source = Path.Combine(_root, "docs");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
        File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "beta");
        var archivePath = Path.Combine(_root, "out", "docs.zip");

        // The out folder does not exist yet, so the builder has to create it; with
        // PreserveDirectoryStructure the entries sit under docs/, which is why the files come back
        // under restored/docs.
        await new ZipCompressionService().BuildArchiveAsync(new ArchiveInputSet([source], _root, archivePath, "docs", PreserveDirectoryStructure: true));
        var result = await new ZipExtractionService().ExtractArchiveAsync(archivePath, Path.Combine(_root, "restored"));

        Assert.Equal(2, result.ExtractedFiles.Count);
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(_root, "restored", "docs", "a.txt")));
        Assert.Equal("beta", File.ReadAllText(Path.Combine(_root, "restored", "docs", "sub", "b.txt")));
    }

    [Fact]
    public async Task EntryClimbingOutOfTheDestinationIsRefused()
    {
        var archivePath = Path.Combine(_root, "evil.zip");
        using (var archive = ZipFile.Open(archivePath, ZipArchiveMode.Create))
        {
            // The using blocks close the entry and the archive before extraction starts, so the
            // climbing entry is fully written.
            using var writer = new StreamWriter(archive.CreateEntry("../escaped.txt").Open());
            writer.Write("x");
        }

        var destination = Path.Combine(_root, "dest");
        await Assert.ThrowsAsync<InvalidDataException>(() => new ZipExtractionService().ExtractArchiveAsync(archivePath, destination));

        Assert.False(File.Exists(Path.Combine(_root, "escaped.txt")));
        Assert.False(Directory.Exists(destination));
    }
}
