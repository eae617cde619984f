/*
 * Creates uniquely named scratch directories under a root folder and removes them again;
 * RunScopedAsync ties one directory's lifetime to a single async callback.
 */
using System.IO;

namespace Zalvilix.Archive;

public sealed class TemporaryWorkspaceService
{
    private readonly string _rootDirectory;

    public TemporaryWorkspaceService(string? rootDirectory = null)
    {
        // Without a root, workspaces go in a fixed subfolder of the system temp path.
        _rootDirectory = rootDirectory ?? Path.Combine(Path.GetTempPath(), "JALVELIA");
    }

    public string CreateWorkspace(string? prefix = null)
    {
        // Prefix "build" gives a folder like build-<32 hex digits>; the GUID keeps concurrent
        // workspaces apart.
        var workspace = Path.Combine(_rootDirectory, $"{prefix ?? "work"}-{Guid.NewGuid():N}");
        Directory.CreateDirectory(workspace);
        return workspace;
    }

    public async Task<T> RunScopedAsync<T>(Func<string, Task<T>> action, string? prefix = null)
    {
        ArgumentNullException.ThrowIfNull(action);

        var workspace = CreateWorkspace(prefix);
        try
        {
            return await action(workspace).ConfigureAwait(false);
        }
        finally
        {
            // Removal is attempted whether the callback returns, throws or is cancelled.
            TryDelete(workspace);
        }
    }

    public void TryDelete(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
        {
            return;
        }

        // IO and access failures are swallowed, so cleanup in a finally does not replace the
        // callback's outcome with one of these errors.
        try
        {
            Directory.Delete(path, recursive: true);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
