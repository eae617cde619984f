/*
 * Drives the ZIP extraction tab, which holds one input archive and an output folder. Both the name
 * mode and the folder start from settings, and the commands are gated on the lock state. The tab
 * supplies the base tab with a readiness check, a user-facing readiness message and the Extract
 * job request.
 */
using Zalvilix.Core;
using Zalvilix.Gui.Infrastructure;
using Zalvilix.Gui.Services;

namespace Zalvilix.Gui.ViewModels;

public sealed class ExtractTabViewModel : BaseTabViewModel
{
    private NameMode _selectedNameMode;

    public ExtractTabViewModel(
        FileDialogService fileDialogService,
        ToastNotificationService toastNotificationService,
        ExecutionUiService executionUiService,
        Action<JobResult, string?> showResult,
        Action<string, string> showError,
        Func<bool> confirmExecution,
        Func<bool> isUiLockedProvider,
        RetryStateController retryStateController,
        ExecutionStateController executionStateController,
        LogPanelViewModel logPanelViewModel,
        SettingsProvider settingsProvider)
        : base("解凍", fileDialogService, toastNotificationService, executionUiService, showResult, showError, confirmExecution, isUiLockedProvider, retryStateController, executionStateController, logPanelViewModel, settingsProvider)
    {
        // The name mode starts from the DecryptNameMode setting; no separate extract setting is
        // read here.
        _selectedNameMode = settingsProvider.Settings.DecryptNameMode;
        OutputPath = settingsProvider.Settings.DefaultOutputDirectory;
        // Browsing and clearing are disabled while the UI is locked; clearing also needs at least
        // one target.
        BrowseInputFileCommand = new RelayCommand(BrowseInputFile, () => !IsLocked);
        ClearInputFileCommand = new RelayCommand(ClearInputFile, () => !IsLocked && HasTargets);
        BrowseOutputPathCommand = new RelayCommand(BrowseOutputPath, () => !IsLocked);
    }

    public RelayCommand BrowseInputFileCommand { get; }

    public RelayCommand ClearInputFileCommand { get; }

    public RelayCommand BrowseOutputPathCommand { get; }

    public NameMode SelectedNameMode
    {
        get => _selectedNameMode;
        set => SetProperty(ref _selectedNameMode, value);
    }

    public string Description => "展開先を指定してください。上書き確認は設定の方針に従います。";

    public string InputFilePath => Targets.FirstOrDefault()?.FullPath ?? string.Empty;

    public override void NotifyAdditionalCommandStates()
    {
        // The null checks keep this harmless if it runs before the constructor body has assigned
        // the commands.
        BrowseInputFileCommand?.NotifyCanExecuteChanged();
        ClearInputFileCommand?.NotifyCanExecuteChanged();
        BrowseOutputPathCommand?.NotifyCanExecuteChanged();
        RaisePropertyChanged(nameof(InputFilePath));
    }

    /// <summary>
    /// This counts checked paths rather than targets, so an added but unchecked archive keeps the
    /// run disabled.
    /// </summary>
    protected override bool CanExecuteCore()
        => !IsLocked && CheckedPaths.Count > 0 && !string.IsNullOrWhiteSpace(OutputPath);

    protected override string? GetExecutionReadinessMessage()
    {
        // The checks run in order, so a missing archive is reported before a missing output
        // folder.
        if (!HasTargets)
        {
            return "解凍する ZIP ファイルを追加してください。";
        }

        if (string.IsNullOrWhiteSpace(OutputPath))
        {
            return "展開先を指定してください。";
        }

        return "実行できます。上書きの扱いは設定の方針に従います。";
    }

    /// <summary>
    /// Packs the given paths and OutputPath into an Extract request. It uses password security
    /// mode, the chosen name mode, the overwrite mode and log level from settings, a prompt
    /// password source, and the current UTC time.
    /// </summary>
    protected override JobRequest CreateRequest(IReadOnlyList<string> paths)
        => new(
            CommandType.Extract,
            new JobTarget(paths, new OutputTarget(OutputPath, true), OriginalItemType.File),
            new JobOptions(
                SecurityMode.Password,
                ProcessingMode.Extract,
                SelectedNameMode,
                Settings.OverwriteMode,
                PasswordInputSource.Prompt("none"),
                null,
                null,
                false,
                null,
                Settings.LogLevel,
                false,
                true,
                false,
                false,
                null),
            DateTimeOffset.UtcNow);

    public void SetInputFile(string? path)
    {
        // A blank path clears the input instead of adding an empty target.
        if (string.IsNullOrWhiteSpace(path))
        {
            ClearInputFile();
            return;
        }

        ReplaceWithSinglePath(path);
        RaisePropertyChanged(nameof(InputFilePath));
    }

    private void BrowseOutputPath()
    {
        // The dialog opens at the current OutputPath; cancelling returns null and keeps the old
        // value.
        var selected = FileDialogService.PickFolder("解凍先フォルダを選択", OutputPath);
        if (!string.IsNullOrWhiteSpace(selected))
        {
            OutputPath = selected;
        }
    }

    private void BrowseInputFile()
    {
        // The filter lists ZIP files first, so that is the default choice, with all files as a
        // fallback.
        var selected = FileDialogService.PickFile(
            "解凍する ZIP ファイルを選択",
            "ZIP ファイル|*.zip|すべてのファイル|*.*");
        if (!string.IsNullOrWhiteSpace(selected))
        {
            SetInputFile(selected);
        }
    }

    private void ClearInputFile()
    {
        ReplaceWithSinglePath(string.Empty);
        RaisePropertyChanged(nameof(InputFilePath));
    }
}
