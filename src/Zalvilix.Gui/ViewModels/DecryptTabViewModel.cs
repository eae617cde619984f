/*
 * Drives a decryption tab that takes one encrypted input file, a password, an optional key file,
 * an output folder and a name mode, and turns them into a Decrypt job request. Choosing an input
 * through the dialog or SetInputFile replaces the targets and reruns header detection, which sets
 * NeedsKeyFile. Setters for Password, KeyFilePath and NeedsKeyFile call NotifyCommandStates, so
 * CanExecuteCore is re-evaluated whenever one of its inputs changes. GetExecutionReadinessMessage
 * explains the first unmet condition, and CreateRequest packs the current state into the request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalvilix.Core;
using Zalvilix.Format;
using Zalvilix.Gui.Infrastructure;
using Zalvilix.Gui.Services;

namespace Zalvilix.Gui.ViewModels;

/// <summary>
/// Decrypt tab: handles a single .enc input and reads its header to decide whether a key file is
/// required.
/// </summary>
public sealed class DecryptTabViewModel : BaseTabViewModel
{
    private bool _showPassword;
    private bool _needsKeyFile;
    private NameMode _selectedNameMode;
    private string _password = string.Empty;
    private string _keyFilePath = string.Empty;
    private string _detectedSecurityText = "判定待ち";

    public DecryptTabViewModel(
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
        : base("復号", fileDialogService, toastNotificationService, executionUiService, showResult, showError, confirmExecution, isUiLockedProvider, retryStateController, executionStateController, logPanelViewModel, settingsProvider)
    {
        // The name mode and output folder are seeded from settings; the SelectedNameMode setter
        // only stores the new value in this view model.
        _selectedNameMode = settingsProvider.Settings.DecryptNameMode;
        OutputPath = settingsProvider.Settings.DefaultOutputDirectory;
        // Replaces the field's initial placeholder text before any file is chosen.
        DetectedSecurityText = "ファイルを選択すると保護方式を判定します。";
        // Each browse command is disabled while the UI is locked.
        BrowseInputFileCommand = new RelayCommand(BrowseInputFile, () => !IsLocked);
        // Clearing is only offered when there is an input file.
        ClearInputFileCommand = new RelayCommand(ClearInputFile, () => !IsLocked && HasTargets);
        BrowseOutputPathCommand = new RelayCommand(BrowseOutputPath, () => !IsLocked);
        BrowseKeyFileCommand = new RelayCommand(BrowseKeyFile, () => !IsLocked);
    }
    public RelayCommand BrowseInputFileCommand { get; }
    public RelayCommand ClearInputFileCommand { get; }
    public RelayCommand BrowseOutputPathCommand { get; }
    public RelayCommand BrowseKeyFileCommand { get; }

    public string Password
    {
        get => _password;
        set
        {
            // CanExecuteCore requires a non-blank password, so every change must refresh the run
            // command's enabled state.
            if (SetProperty(ref _password, value))
            {
                NotifyCommandStates();
            }
        }
    }

    public bool ShowPassword
    {
        get => _showPassword;
        set => SetProperty(ref _showPassword, value);
    }

    public string KeyFilePath
    {
        get => _keyFilePath;
        set
        {
            // Refreshing here matters when NeedsKeyFile is true, because only then does a blank
            // key file path block execution.
            if (SetProperty(ref _keyFilePath, value))
            {
                NotifyCommandStates();
            }
        }
    }

    public string DetectedSecurityText
    {
        get => _detectedSecurityText;
        set => SetProperty(ref _detectedSecurityText, value);
    }

    public bool NeedsKeyFile
    {
        get => _needsKeyFile;
        set
        {
            // The badge and guidance texts are computed from NeedsKeyFile, so they are re-raised
            // only when the flag actually changes.
            if (SetProperty(ref _needsKeyFile, value))
            {
                NotifyCommandStates();
                RaisePropertyChanged(nameof(DetectionBadgeText));
                RaisePropertyChanged(nameof(KeyFileGuidance));
            }
        }
    }

    public NameMode SelectedNameMode
    {
        get => _selectedNameMode;
        set => SetProperty(ref _selectedNameMode, value);
    }

    public string DetectionBadgeText => NeedsKeyFile ? "高セキュリティ" : "標準";

    public string KeyFileGuidance => NeedsKeyFile
        ? "このファイルはパスワードと対応する鍵ファイルが必要です。"
        : "このファイルはパスワードのみで復号できます。";

    /// <summary>
    /// Only the first target is shown; with no targets the path reads as empty.
    /// </summary>
    public string InputFilePath => Targets.FirstOrDefault()?.FullPath ?? string.Empty;
    public override void NotifyAdditionalCommandStates()
    {
        BrowseInputFileCommand?.NotifyCanExecuteChanged();
        ClearInputFileCommand?.NotifyCanExecuteChanged();
        BrowseOutputPathCommand?.NotifyCanExecuteChanged();
        BrowseKeyFileCommand?.NotifyCanExecuteChanged();
        // InputFilePath derives from Targets, so it is refreshed along with command states.
        RaisePropertyChanged(nameof(InputFilePath));
    }

    /// <summary>
    /// A key file path is only required when the selected file's header demands one. A path left
    /// over from an earlier file is still passed to the request.
    /// </summary>
    protected override bool CanExecuteCore()
    {
        // For example, a header that demands a key file with a blank KeyFilePath makes the last
        // clause false, so execution stays disabled even with a password entered.
        return !IsLocked
            && CheckedPaths.Count > 0
            && !string.IsNullOrWhiteSpace(OutputPath)
            && !string.IsNullOrWhiteSpace(Password)
            && (!NeedsKeyFile || !string.IsNullOrWhiteSpace(KeyFilePath));
    }

    /// <summary>
    /// The checks run in the same order as CanExecuteCore, and the first unmet one decides the
    /// message.
    /// </summary>
    protected override string GetExecutionReadinessMessage()
    {
        if (!HasTargets)
        {
            return ".enc ファイルを追加してください。";
        }

        if (string.IsNullOrWhiteSpace(OutputPath))
        {
            return "復号後の出力先を指定してください。";
        }

        if (string.IsNullOrWhiteSpace(Password))
        {
            return "復号に使用するパスワードを入力してください。";
        }

        if (NeedsKeyFile && string.IsNullOrWhiteSpace(KeyFilePath))
        {
            return "このファイルは鍵ファイルが必要です。対応する .enckey を指定してください。";
        }

        return "実行できます。判定結果と出力名ルールを確認してから実行してください。";
    }

    protected override JobRequest CreateRequest(IReadOnlyList<string> paths)
    {
        // The security mode comes from header detection, not from a user choice.
        var securityMode = NeedsKeyFile ? SecurityMode.PasswordAndKeyFile : SecurityMode.Password;
        // The item type is always File, because this tab decrypts a single file.
        var target = new JobTarget(paths, new OutputTarget(OutputPath, true), OriginalItemType.File);
        // NeedsKeyFile is passed alongside the key file path, and a blank path becomes null.
        var options = new JobOptions(securityMode, ProcessingMode.Decrypt, SelectedNameMode, Settings.OverwriteMode, PasswordInputSource.Prompt("gui"), Password, string.IsNullOrWhiteSpace(KeyFilePath) ? null : new FilePath(KeyFilePath), NeedsKeyFile, null, Settings.LogLevel, false, true, false);
        return new JobRequest(CommandType.Decrypt, target, options, DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Only an existing file with the .enc extension (any case) is parsed; anything else resets
    /// detection to standard.
    /// </summary>
    protected override void OnSelectionChanged()
    {
        // A missing node, a missing file or a different extension ends detection early without
        // opening anything.
        if (SelectedNode is null || !File.Exists(SelectedNode.FullPath) || !SelectedNode.FullPath.EndsWith(".enc", StringComparison.OrdinalIgnoreCase))
        {
            DetectedSecurityText = "ファイルを選択すると保護方式を判定します。";
            NeedsKeyFile = false;
            return;
        }

        try
        {
            using var stream = File.OpenRead(SelectedNode.FullPath);
            // Parses the file header to read its security mode; the stream is closed when the try
            // block ends.
            var model = new EncFileReader().Read(stream);
            // Only the PasswordAndKeyFile mode in the fixed header marks the file as needing a key
            // file; any other mode counts as password-only.
            NeedsKeyFile = model.FixedHeader.SecurityMode == SecurityMode.PasswordAndKeyFile;
            DetectedSecurityText = NeedsKeyFile
                ? "このファイルはパスワードと鍵ファイルの両方が必要です。"
                : "このファイルはパスワードのみで復号できます。";
        }
        catch
        {
            // Any failure to open or parse the file lands here and falls back to not requiring a
            // key file, so only the password is enforced.
            DetectedSecurityText = "形式を判定できませんでした。CCNEX の .enc ファイルか確認してください。";
            NeedsKeyFile = false;
        }
    }

    /// <summary>
    /// An empty or whitespace path acts as clear. Otherwise the targets are replaced by this one
    /// path and detection reruns.
    /// </summary>
    public void SetInputFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            // Clearing also wipes the password and key file path, not just the input.
            ClearInputFile();
            return;
        }

        // Targets are replaced before the path is re-raised and detection reruns, so both see the
        // new input.
        ReplaceWithSinglePath(path);
        RaisePropertyChanged(nameof(InputFilePath));
        OnSelectionChanged();
    }

    private void BrowseOutputPath()
    {
        var picked = FileDialogService.PickFolder("復号後の出力先フォルダを選択", OutputPath);
        if (!string.IsNullOrWhiteSpace(picked))
        {
            OutputPath = picked;
        }
    }

    private void BrowseKeyFile()
    {
        // The dialog filter lists .enckey files first and still allows all files.
        var picked = FileDialogService.PickFile("鍵ファイルを選択", "CCNEX key file|*.enckey|All files|*.*");
        if (!string.IsNullOrWhiteSpace(picked))
        {
            KeyFilePath = picked;
        }
    }

    private void BrowseInputFile()
    {
        var picked = FileDialogService.PickFile("復号するファイルを選択", "CCNEX 暗号化ファイル|*.enc|すべてのファイル|*.*");
        if (!string.IsNullOrWhiteSpace(picked))
        {
            // Going through SetInputFile makes a browsed file run the same header detection as one
            // set programmatically.
            SetInputFile(picked);
        }
    }

    /// <summary>
    /// Also wipes the password and key file so they do not carry over to the next input.
    /// </summary>
    private void ClearInputFile()
    {
        ReplaceWithSinglePath(string.Empty);
        Password = string.Empty;
        KeyFilePath = string.Empty;
        // Resetting the flag through its setter also refreshes command states and the badge and
        // guidance texts.
        NeedsKeyFile = false;
        DetectedSecurityText = "ファイルを選択すると保護方式を判定します。";
        RaisePropertyChanged(nameof(InputFilePath));
    }
}
