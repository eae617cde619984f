/*
 * Drives the command line end to end with a password taken from an environment variable. It covers
 * round trips for encrypt, decrypt, compress, extract and protect, key file lookup, relative
 * outputs, and the exit codes for usage errors, bad secrets, skipped and missing items, as well as
 * log levels.
 */
using Zalvilix.Cli;
using Zalvilix.Logging;

namespace Zalvilix.Tests;

/// <summary>
/// Runs the command line as Program.Main does, on files made in a temporary folder.
/// </summary>
public sealed class CliTests : IDisposable
{
    /// <summary>
    /// Environment variables are process-wide, so the password set here is seen by every test in
    /// the run.
    /// </summary>
    private const string PasswordVariable = "ZALVILIX_TEST_PASSWORD";
    private readonly string _root = Directory.CreateTempSubdirectory("zalvilix-cli-").FullName;

    public CliTests()
    {
        Environment.SetEnvironmentVariable(PasswordVariable, "correct horse");
        File.WriteAllText(Path("a.txt"), "alpha");
        Directory.CreateDirectory(Path("docs", "sub"));
        File.WriteAllText(Path("docs", "one.txt"), "one");
        File.WriteAllText(Path("docs", "sub", "two.txt"), "two");
    }

    public void Dispose() => Directory.Delete(_root, recursive: true);

    /// <summary>
    /// This helper is named Path and hides System.IO.Path inside the class, so the real one has to
    /// be written out in full.
    /// </summary>
    private string Path(params string[] parts) => System.IO.Path.Combine([_root, .. parts]);

    private static Task<int> RunAsync(params string[] args)
    {
        var masker = new SensitiveDataMasker();
        return new CliApp(new CompositeLogger(), masker).RunAsync(args);
    }

    /// <summary>
    /// Suffix naming turns a.txt into a.txt.enc inside the output folder, which is the name the
    /// later tests look for.
    /// </summary>
    private Task<int> EncryptAsync(string input, string output, params string[] extra) =>
        RunAsync(["encrypt", "--input", input, "--output", output, "--name-mode", "suffix", "--password-env", PasswordVariable, "--quiet", .. extra]);

    /// <summary>
    /// Decrypt gets no --name-mode, and the tests expect the original name back, as in plain/a.txt.
    /// </summary>
    private Task<int> DecryptAsync(string input, string output, params string[] extra) =>
        RunAsync(["decrypt", "--input", input, "--output", output, "--password-env", PasswordVariable, "--quiet", .. extra]);

    [Fact]
    public async Task EncryptThenDecryptRestoresTheFile()
    {
        Assert.Equal(0, await EncryptAsync(Path("a.txt"), Path("enc")));
        Assert.Equal(0, await DecryptAsync(Path("enc", "a.txt.enc"), Path("plain")));

        Assert.Equal("alpha", File.ReadAllText(Path("plain", "a.txt")));
    }

    [Fact]
    public async Task PasswordKeyModeWritesAKeyFileThatDecryptFindsOrIsGiven()
    {
        Assert.Equal(0, await EncryptAsync(Path("a.txt"), Path("enc"), "--mode", "password-key", "--generate-key-file"));
        Assert.True(File.Exists(Path("enc", "a.txt.enckey")));
        // No --key-file is given here, so decrypt has to find a.txt.enckey beside the .enc; once
        // the key file is moved, it needs the path spelled out.
        Assert.Equal(0, await DecryptAsync(Path("enc", "a.txt.enc"), Path("beside")));

        Directory.CreateDirectory(Path("keys"));
        File.Move(Path("enc", "a.txt.enckey"), Path("keys", "mine.enckey"));
        Assert.Equal(0, await DecryptAsync(Path("enc", "a.txt.enc"), Path("given"), "--key-file", Path("keys", "mine.enckey")));

        Assert.Equal("alpha", File.ReadAllText(Path("beside", "a.txt")));
        Assert.Equal("alpha", File.ReadAllText(Path("given", "a.txt")));
    }

    [Fact]
    public async Task CompressThenExtractGivesTheFolderBack()
    {
        Assert.Equal(0, await RunAsync("compress", "--input", Path("docs"), "--output", Path("zips"), "--name-mode", "suffix", "--quiet"));
        // The test expects the zip's docs root to land one level further down, inside a folder
        // named after the archive: out/docs/docs/sub.
        Assert.Equal(0, await RunAsync("extract", "--input", Path("zips", "docs.zip"), "--output", Path("out"), "--quiet"));

        Assert.Equal("two", File.ReadAllText(Path("out", "docs", "docs", "sub", "two.txt")));
    }

    [Fact]
    public async Task OutputsNamedWithoutAFolderAreWrittenInTheCurrentFolder()
    {
        var previous = Environment.CurrentDirectory;
        // The current directory is process-wide, so it is put back in finally even when an
        // assertion fails.
        Environment.CurrentDirectory = _root;
        try
        {
            Assert.Equal(0, await EncryptAsync("a.txt", "a.enc"));
            Assert.Equal(0, await RunAsync("compress", "--input", "docs", "--output", "docs.zip", "--quiet"));
            Assert.Equal(0, await RunAsync("extract", "--input", "docs.zip", "--output", "back.d", "--quiet"));
        }
        finally
        {
            Environment.CurrentDirectory = previous;
        }

        Assert.True(File.Exists(Path("a.enc")));
        // Unlike the absolute output in the compress test, back.d holds docs directly, with no
        // extra folder named after the zip.
        Assert.Equal("two", File.ReadAllText(Path("back.d", "docs", "sub", "two.txt")));
    }

    [Fact]
    public async Task ProtectedFolderDecryptsBack()
    {
        // Protect zips and encrypts the folder in one step and writes docs.zip.enc together with
        // its key file.
        Assert.Equal(0, await RunAsync("protect", "--input", Path("docs"), "--output", Path("safe"), "--mode", "password-key", "--generate-key-file", "--name-mode", "suffix", "--password-env", PasswordVariable, "--quiet"));
        Assert.True(File.Exists(Path("safe", "docs.zip.enckey")));
        Assert.Equal(0, await DecryptAsync(Path("safe", "docs.zip.enc"), Path("back")));

        Assert.Equal("one", File.ReadAllText(Path("back", "docs", "docs", "one.txt")));
    }

    /// <summary>
    /// Help exits 0; an unknown command, a bad --overwrite value, a missing --input and a password
    /// option on compress each exit 2.
    /// </summary>
    [Theory]
    [InlineData(0, "--help")]
    [InlineData(0, "decrypt", "--help")]
    [InlineData(2, "frob", "--input", "a")]
    [InlineData(2, "encrypt", "--input", "a", "--output", "o", "--overwrite", "maybe")]
    [InlineData(2, "encrypt", "--output", "o")]
    [InlineData(2, "compress", "--input", "a", "--output", "o", "--password-env", PasswordVariable)]
    public async Task HelpAndUsageErrorsGiveTheirExitCodes(int expected, params string[] args)
    {
        Assert.Equal(expected, await RunAsync(args));
    }

    [Fact]
    public async Task WrongSecretsAndChangedBytesExitFourAndWriteNothing()
    {
        // Two key files are made so that b.txt.enckey can be offered as the wrong key for
        // a.txt.enc.
        await EncryptAsync(Path("a.txt"), Path("enc"), "--mode", "password-key", "--generate-key-file");
        File.WriteAllText(Path("b.txt"), "beta");
        await EncryptAsync(Path("b.txt"), Path("enc"), "--mode", "password-key", "--generate-key-file");
        var changed = File.ReadAllBytes(Path("enc", "a.txt.enc"));
        // Flips one bit near the end of a copy of the .enc; copying the key file as changed.enckey
        // lets decrypt find it beside that copy.
        changed[^20] ^= 1;
        File.WriteAllBytes(Path("changed.enc"), changed);
        File.Copy(Path("enc", "a.txt.enckey"), Path("changed.enckey"));
        var header = File.ReadAllBytes(Path("enc", "a.txt.enc"));
        // A second copy flips a bit at a fixed offset near the start instead, again with a
        // matching key file beside it.
        header[56] ^= 1;
        File.WriteAllBytes(Path("header.enc"), header);
        File.Copy(Path("enc", "a.txt.enckey"), Path("header.enckey"));

        var key = File.ReadAllBytes(Path("enc", "a.txt.enckey"));
        // Flips one bit near the end of a copy of the key file.
        key[^40] ^= 1;
        File.WriteAllBytes(Path("changed-material.enckey"), key);

        Environment.SetEnvironmentVariable("ZALVILIX_TEST_WRONG", "wrong");
        // A wrong password, another file's key file, changed .enc bytes at either place and a
        // changed key file each exit 4.
        Assert.Equal(4, await RunAsync("decrypt", "--input", Path("enc", "a.txt.enc"), "--output", Path("out"), "--password-env", "ZALVILIX_TEST_WRONG", "--quiet"));
        Assert.Equal(4, await DecryptAsync(Path("enc", "a.txt.enc"), Path("out"), "--key-file", Path("enc", "b.txt.enckey")));
        Assert.Equal(4, await DecryptAsync(Path("changed.enc"), Path("out")));
        Assert.Equal(4, await DecryptAsync(Path("header.enc"), Path("out")));
        Assert.Equal(4, await DecryptAsync(Path("enc", "a.txt.enc"), Path("out"), "--key-file", Path("changed-material.enckey")));

        // None of the five failures may leave a file in out; the folder may be absent or empty.
        Assert.False(Directory.Exists(Path("out")) && Directory.EnumerateFileSystemEntries(Path("out")).Any());
    }

    [Fact]
    public async Task SkipLeavesAnExistingOutputAndReplaceWritesItAnew()
    {
        Directory.CreateDirectory(Path("enc"));
        File.WriteAllText(Path("enc", "a.txt.enc"), "old");

        // With skip the existing output stays as it was and the run exits 9; replace then writes
        // it anew and exits 0.
        Assert.Equal(9, await EncryptAsync(Path("a.txt"), Path("enc"), "--overwrite", "skip"));
        Assert.Equal("old", File.ReadAllText(Path("enc", "a.txt.enc")));
        Assert.Equal(0, await EncryptAsync(Path("a.txt"), Path("enc"), "--overwrite", "replace"));
        Assert.NotEqual("old", File.ReadAllText(Path("enc", "a.txt.enc")));
    }

    [Fact]
    public async Task MissingInputEndsAsAFailedItemWithInputNotFound()
    {
        // A missing input is not a usage error: it exits 9, like the skipped item above.
        Assert.Equal(9, await EncryptAsync(Path("missing.txt"), Path("enc")));
    }

    [Fact]
    public async Task LogFileGetsTheLinesOfTheChosenLevel()
    {
        await EncryptAsync(Path("a.txt"), Path("enc"), "--log-file", Path("warn.log"), "--log-level", "warn");
        await EncryptAsync(Path("a.txt"), Path("enc2"), "--log-file", Path("info.log"), "--log-level", "info");

        // A successful encryption logs nothing at warn level, yet the file is still created, only
        // empty.
        Assert.Equal(string.Empty, File.ReadAllText(Path("warn.log")));
        Assert.Contains("Encrypted item. | input=", File.ReadAllText(Path("info.log")));
    }
}
