using System.Threading;
using System.Threading.Tasks;
using Zalvilix.Core;

namespace Zalvilix.Execution;

/// <summary>
/// Answers the overwrite prompt that OverwriteMode.Ask needs from an interactive user.
/// </summary>
public interface IOverwriteConfirmationService
{
    Task<OverwritePromptDecision> ConfirmAsync(OverwritePromptRequest request, CancellationToken cancellationToken);
}

public enum OverwritePromptDecision
{
    Replace,
    Skip,
    Cancel
}

public sealed record OverwritePromptRequest(string InputPath, string OutputPath, CommandType CommandType);

/// <summary>
/// Thrown when the user answers Cancel to an overwrite prompt; the engine then ends the whole job.
/// </summary>
public sealed class OverwriteCancelledException : Exception
{
    public OverwriteCancelledException(string inputPath, string outputPath)
        : base($"Overwrite of '{outputPath}' was cancelled.")
    {
        InputPath = inputPath;
        OutputPath = outputPath;
    }

    public string InputPath { get; }

    public string OutputPath { get; }
}
