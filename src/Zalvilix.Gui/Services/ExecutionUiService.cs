using System.Windows;
using Zalvilix.Core;
using Zalvilix.Execution;
using Zalvilix.Logging;

namespace Zalvilix.Gui.Services;

/// <summary>
/// Runs jobs on pool threads through the shared engine. The engine reaches the overwrite dialog
/// through this class, which opens it on the UI thread.
/// </summary>
public sealed class ExecutionUiService : IOverwriteConfirmationService
{
    private readonly ZalvilixApplicationService _applicationService;
    private readonly IOverwriteConfirmationService _overwriteConfirmation;

    public ExecutionUiService(ILogger logger, IOverwriteConfirmationService overwriteConfirmation)
    {
        _applicationService = ZalvilixApplicationService.CreateDefault(logger);
        _overwriteConfirmation = overwriteConfirmation;
    }

    /// <summary>
    /// Every entry point of the application service reaches the same engine, and the request's
    /// command type picks the executor.
    /// </summary>
    public Task<JobResult> ExecuteAsync(JobRequest request, ProgressReporter progress, CancellationToken cancellationToken) =>
        Task.Run(() => _applicationService.ExecuteEncryptAsync(request, progress, cancellationToken, this));

    public Task<OverwritePromptDecision> ConfirmAsync(OverwritePromptRequest request, CancellationToken cancellationToken) =>
        Application.Current.Dispatcher.InvokeAsync(() => _overwriteConfirmation.ConfirmAsync(request, cancellationToken)).Task.Unwrap();
}
