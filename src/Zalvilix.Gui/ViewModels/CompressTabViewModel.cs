/*
 * Turns the tab's checked paths and a chosen output folder into a ZIP compression job request. It
 * overrides the base tab's readiness check, its readiness message and its request factory with
 * compress-specific rules, and adds a folder-browse command whose enabled state follows the UI
 * lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalvilix.Core;
using Zalvilix.Gui.Infrastructure;
using Zalvilix.Gui.Services;

namespace Zalvilix.Gui.ViewModels;

public sealed class CompressTabViewModel : BaseTabViewModel
{
    public CompressTabViewModel(
        FileDialogService fileDialogService,
        ToastNotificationService toastNotificationService,
        ExecutionUiService executionUiService,
        Action<JobResult, string> showResult,
        Action<string, string> showError,
        Func<bool> confirmExecution,
        Func<bool> isUiLockedProvider,
        RetryStateController retryStateController,
        ExecutionStateController executionStateController,
        LogPanelViewModel logPanelViewModel,
        SettingsProvider settingsProvider)
        : base("圧縮", fileDialogService, toastNotificationService, executionUiService, showResult, showError, confirmExecution, isUiLockedProvider, retryStateController, executionStateController, logPanelViewModel, settingsProvider)
    {
        // The browse button is enabled only while the tab is not locked;
        // NotifyAdditionalCommandStates re-raises its CanExecute so the button follows lock
        // changes.
        BrowseOutputPathCommand = new RelayCommand(BrowseOutputPath, () => !IsLocked);
    }
    public RelayCommand BrowseOutputPathCommand { get; }

    /// <summary>
    /// Fixed text shown to the user; the ZIP-only and structure-preserving behaviour itself is
    /// decided by the Compress job, not this class.
    /// </summary>
    public string Description => "ZIP のみ対応しています。フォルダ構造は保持されます。";
    public override void NotifyAdditionalCommandStates()
    {
        BrowseOutputPathCommand?.NotifyCanExecuteChanged();
    }

    protected override bool CanExecuteCore()
    {
        // All three must hold: the tab is unlocked, at least one path is checked, and the output
        // folder is not blank.
        return !IsLocked && CheckedPaths.Count > 0 && !string.IsNullOrWhiteSpace(OutputPath);
    }

    protected override string GetExecutionReadinessMessage()
    {
        // The checks run in order and only the first unmet one is reported, so a missing target
        // hides a missing output folder.
        if (!HasTargets)
        {
            return "圧縮する対象を追加してください。";
        }

        if (string.IsNullOrWhiteSpace(OutputPath))
        {
            return "ZIP の出力先を指定してください。";
        }

        return "実行できます。フォルダ構造は保持されます。";
    }

    protected override JobRequest CreateRequest(IReadOnlyList<string> paths)
    {
        // The whole job is marked Directory when any single path exists as a directory, otherwise
        // File; for example, one folder plus two files gives Directory.
        var target = new JobTarget(paths, new OutputTarget(OutputPath, true), paths.Any(Directory.Exists) ? OriginalItemType.Directory : OriginalItemType.File);
        // Password mode with a null password and key file; the name mode is taken from the encrypt
        // setting.
        var options = new JobOptions(SecurityMode.Password, ProcessingMode.Compress, Settings.EncryptNameMode, Settings.OverwriteMode, PasswordInputSource.Prompt("none"), null, null, false, null, Settings.LogLevel, false, true, false);
        return new JobRequest(CommandType.Compress, target, options, DateTimeOffset.UtcNow);
    }

    private void BrowseOutputPath()
    {
        // The picker opens at the current output folder; a null or blank result leaves OutputPath
        // unchanged.
        var picked = FileDialogService.PickFolder("ZIP の出力先フォルダを選択", OutputPath);
        if (!string.IsNullOrWhiteSpace(picked))
        {
            OutputPath = picked;
        }
    }
}
