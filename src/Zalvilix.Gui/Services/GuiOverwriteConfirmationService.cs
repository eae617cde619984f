/*
 * Shows a modal overwrite dialog for one input and output path pair and returns the user's choice
 * as an already completed task.
 */
using Zalvilix.Execution;
using System.Windows;
using System.Linq;

namespace Zalvilix.Gui.Services;

public sealed class GuiOverwriteConfirmationService : IOverwriteConfirmationService
{
    public Task<OverwritePromptDecision> ConfirmAsync(OverwritePromptRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked only before the dialog opens; once shown, the dialog blocks
        // until it is closed.
        cancellationToken.ThrowIfCancellationRequested();
        var dialog = new OverwriteDialog
        {
            Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive),
        };
        dialog.SetContent(request.InputPath, request.OutputPath);
        dialog.ShowDialog();

        // Yes means Replace and No means Skip; any other result, such as closing the dialog,
        // cancels.
        var decision = dialog.Result switch
        {
            MessageBoxResult.Yes => OverwritePromptDecision.Replace,
            MessageBoxResult.No => OverwritePromptDecision.Skip,
            _ => OverwritePromptDecision.Cancel,
        };

        return Task.FromResult(decision);
    }
}
