using System.Threading;
using System.Threading.Tasks;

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
