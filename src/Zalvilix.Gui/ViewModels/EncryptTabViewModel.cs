/*
 * Collects a password, an optional key file and a zip choice, and turns them into an Encrypt or
 * Protect job request. Property setters re-raise dependent texts and command states, so the
 * descriptions, the strength label and the enabled buttons follow each edit. Two hooks shape a
 * run. BeforeExecutionAsync may force zipping and asks the user to confirm when a key file is
 * used. CreateRequest picks the command and resolves the key-file path. Passwords can also be
 * generated from settings-driven options and copied to the clipboard, which is cleared after a
 * configured delay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zalvilix.Core;
using Zalvilix.Gui.Infrastructure;
using Zalvilix.Gui.Models;
using Zalvilix.Gui.Services;

namespace Zalvilix.Gui.ViewModels;

/// <summary>
/// Encrypt tab: builds an Encrypt or Protect job from the checked paths, password and
/// optional key file settings.
/// </summary>
public sealed class EncryptTabViewModel : BaseTabViewModel
{
    private readonly PasswordGeneratorService _passwordGeneratorService;
    private readonly ClipboardService _clipboardService;
    /// <summary>
    /// Kept here for the toast that confirms a password copy.
    /// </summary>
    private readonly ToastNotificationService _toastNotificationService;
    /// <summary>
    /// Consulted only in high security mode, before a run, to get the user's confirmation.
    /// </summary>
    private readonly IKeyFileWarningService _keyFileWarningService;
    private bool _showPassword;
    private bool _highSecurityModeEnabled;
    private bool _zipBeforeEncrypt;
    private string _password = string.Empty;
    private string _confirmPassword = string.Empty;
    private string _keyFileDirectory = string.Empty;
    /// <summary>
    /// Default key-file name; it is joined with the key-file directory only when high security mode
    /// is on.
    /// </summary>
    private string _keyFileName = "ccnex-key.enckey";
    /// <summary>
    /// Initial value; the constructor overwrites it with the length from settings.
    /// </summary>
    private int _generatedLength = 20;
    private bool _includeUpper = true;
    private bool _includeLower = true;
    private bool _includeDigits = true;
    private bool _includeSymbols = true;

    public EncryptTabViewModel(
        FileDialogService fileDialogService,
        ToastNotificationService toastNotificationService,
        ExecutionUiService executionUiService,
        PasswordGeneratorService passwordGeneratorService,
        ClipboardService clipboardService,
        IKeyFileWarningService keyFileWarningService,
        Action<JobResult, string> showResult,
        Action<string, string> showError,
        Func<bool> confirmExecution,
        Func<bool> isUiLockedProvider,
        RetryStateController retryStateController,
        ExecutionStateController executionStateController,
        LogPanelViewModel logPanelViewModel,
        SettingsProvider settingsProvider)
        : base("暗号化", fileDialogService, toastNotificationService, executionUiService, showResult, showError, confirmExecution, isUiLockedProvider, retryStateController, executionStateController, logPanelViewModel, settingsProvider)
    {
        _passwordGeneratorService = passwordGeneratorService;
        _clipboardService = clipboardService;
        _toastNotificationService = toastNotificationService;
        _keyFileWarningService = keyFileWarningService;
        GeneratePasswordCommand = new RelayCommand(GeneratePassword, () => !IsLocked);
        CopyPasswordCommand = new AsyncRelayCommand(CopyPasswordAsync, () => !IsLocked && !string.IsNullOrEmpty(Password));
        BrowseOutputPathCommand = new RelayCommand(BrowseOutputPath, () => !IsLocked);
        BrowseKeyFileDirectoryCommand = new RelayCommand(BrowseKeyFileDirectory, () => !IsLocked);
        // Starting values come from settings, so the tab opens with the configured output folder,
        // password visibility and generated length.
        OutputPath = settingsProvider.Settings.DefaultOutputDirectory;
        ShowPassword = settingsProvider.Settings.PasswordVisibleByDefault;
        GeneratedLength = settingsProvider.Settings.PasswordGeneration.Length;
    }

    public RelayCommand GeneratePasswordCommand { get; }
    public AsyncRelayCommand CopyPasswordCommand { get; }
    public RelayCommand BrowseOutputPathCommand { get; }
    public RelayCommand BrowseKeyFileDirectoryCommand { get; }

    public string Password
    {
        get => _password;
        set
        {
            // SetProperty reports true only on a real change, so the strength text, execute state
            // and Copy button are refreshed only then; Copy is enabled only for a non-empty
            // password.
            if (SetProperty(ref _password, value))
            {
                RaisePropertyChanged(nameof(PasswordStrength));
                NotifyCommandStates();
                CopyPasswordCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public string ConfirmPassword
    {
        get => _confirmPassword;
        set
        {
            // The confirmation takes part in the execute check, which requires it to equal
            // Password exactly.
            if (SetProperty(ref _confirmPassword, value))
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
    public string PasswordStrength
    {
        get
        {
            // Strength depends on length alone: 0–7 characters is weak, 8–13 is normal, 14 or more
            // is strong. A 10-character password shows normal and a 20-character generated one
            // shows strong, whatever characters they use.
            return Password.Length switch
            {
                <= 7 => "弱い",
                <= 13 => "普通",
                _ => "強い"
            };
        }
    }
    public string SecurityModeDescription
    {
        get
        {
            return HighSecurityModeEnabled
                ? "高セキュリティモードでは、パスワードと専用の鍵ファイルの両方で保護します。"
                : "標準モードでは、パスワードのみで保護します。";
        }
    }

    public string KeyFileDirectoryDescription
    {
        get
        {
            return string.IsNullOrWhiteSpace(KeyFileDirectory)
                ? "未入力の場合は、暗号化ファイルと同じ出力先フォルダへ鍵ファイルを保存します。"
                : "指定したフォルダへ鍵ファイルを保存します。";
        }
    }

    public string FolderProtectionDescription
    {
        get
        {
            // Based on the base class's HasDirectoryTargets; BeforeExecutionAsync raises this text
            // again when it forces zipping.
            return HasDirectoryTargets
                ? "フォルダを含むため、自動的に ZIP 圧縮してから暗号化します。"
                : "ファイルはそのまま暗号化するか、ZIP 圧縮後に暗号化するかを選択できます。";
        }
    }
    public override void NotifyAdditionalCommandStates()
    {
        BrowseOutputPathCommand?.NotifyCanExecuteChanged();
        BrowseKeyFileDirectoryCommand?.NotifyCanExecuteChanged();
        CopyPasswordCommand?.NotifyCanExecuteChanged();
    }

    public bool HighSecurityModeEnabled
    {
        get => _highSecurityModeEnabled;
        set
        {
            // Toggling the mode changes whether a key-file name is required to execute, whether
            // key-file options are shown, and the mode description.
            if (SetProperty(ref _highSecurityModeEnabled, value))
            {
                NotifyCommandStates();
                RaisePropertyChanged(nameof(ShowKeyFileOptions));
                RaisePropertyChanged(nameof(SecurityModeDescription));
            }
        }
    }

    public bool ZipBeforeEncrypt
    {
        get => _zipBeforeEncrypt;
        set => SetProperty(ref _zipBeforeEncrypt, value);
    }

    public bool ShowKeyFileOptions => HighSecurityModeEnabled;

    public string KeyFileDirectory
    {
        get => _keyFileDirectory;
        set
        {
            // A blank directory is allowed: CreateRequest and the browse dialog then fall back to
            // OutputPath.
            if (SetProperty(ref _keyFileDirectory, value))
            {
                RaisePropertyChanged(nameof(KeyFileDirectoryDescription));
                NotifyCommandStates();
            }
        }
    }

    public string KeyFileName
    {
        get => _keyFileName;
        set
        {
            if (SetProperty(ref _keyFileName, value))
            {
                NotifyCommandStates();
            }
        }
    }

    public int GeneratedLength
    {
        get => _generatedLength;
        set => SetProperty(ref _generatedLength, value);
    }

    public bool IncludeUpper
    {
        get => _includeUpper;
        set => SetProperty(ref _includeUpper, value);
    }

    public bool IncludeLower
    {
        get => _includeLower;
        set => SetProperty(ref _includeLower, value);
    }

    public bool IncludeDigits
    {
        get => _includeDigits;
        set => SetProperty(ref _includeDigits, value);
    }

    public bool IncludeSymbols
    {
        get => _includeSymbols;
        set => SetProperty(ref _includeSymbols, value);
    }

    protected override bool CanExecuteCore()
    {
        // The key-file name is required only in high security mode. The key-file directory is
        // never required, because a blank one falls back to the output folder.
        return !IsLocked
            && CheckedPaths.Count > 0
            && !string.IsNullOrWhiteSpace(OutputPath)
            && !string.IsNullOrEmpty(Password)
            && Password == ConfirmPassword
            && (!HighSecurityModeEnabled || !string.IsNullOrWhiteSpace(KeyFileName));
    }

    protected override string GetExecutionReadinessMessage()
    {
        if (!HasTargets)
        {
            return "対象ファイルまたはフォルダを追加してください。";
        }

        if (string.IsNullOrWhiteSpace(OutputPath))
        {
            return "出力先フォルダを指定してください。";
        }

        if (string.IsNullOrWhiteSpace(Password))
        {
            return "暗号化に使用するパスワードを入力してください。";
        }

        if (Password != ConfirmPassword)
        {
            return "確認用パスワードが一致していることを確認してください。";
        }

        if (HighSecurityModeEnabled && string.IsNullOrWhiteSpace(KeyFileName))
        {
            return "高セキュリティモードでは鍵ファイル名を入力してください。";
        }

        // This is only a notice and does not block execution, since CanExecuteCore does not check
        // the directory.
        if (HighSecurityModeEnabled && string.IsNullOrWhiteSpace(KeyFileDirectory))
        {
            return "鍵ファイルは、暗号化ファイルと同じ出力先フォルダへ保存されます。必要に応じて保存先を変更してください。";
        }

        // Once every check passes, the final text depends only on whether any target is a folder.
        if (!HasDirectoryTargets)
        {
            return "実行できます。必要に応じて ZIP 圧縮や高セキュリティモードを設定してください。";
        }

        return "フォルダは ZIP 圧縮後に暗号化されます。内容を確認して実行してください。";
    }

    protected override JobRequest CreateRequest(IReadOnlyList<string> paths)
    {
        // Computed from the paths passed in, so the request reflects exactly the paths being run.
        var hasDirectoryTargets = paths.Any(Directory.Exists);
        // A folder always forces zipping. One file with ZipBeforeEncrypt off gives Encrypt, and
        // adding a folder turns the same request into Protect.
        var zip = ZipBeforeEncrypt || hasDirectoryTargets;
        // For example, with a blank key-file directory and the default name, the key file resolves
        // to the output folder joined with "ccnex-key.enckey".
        var keyFileDirectory = string.IsNullOrWhiteSpace(KeyFileDirectory) ? OutputPath : KeyFileDirectory;
        // In standard mode this stays null, so the options below carry no key-file path.
        var resolvedKeyFilePath = HighSecurityModeEnabled ? Path.Combine(keyFileDirectory, KeyFileName) : null;
        var securityMode = HighSecurityModeEnabled ? SecurityMode.PasswordAndKeyFile : SecurityMode.Password;
        var processingMode = zip ? ProcessingMode.Protect : ProcessingMode.Encrypt;

        return new JobRequest(
            zip ? CommandType.Protect : CommandType.Encrypt,
            new JobTarget(paths, new OutputTarget(OutputPath, true), hasDirectoryTargets ? OriginalItemType.Directory : OriginalItemType.File),
            new JobOptions(
                securityMode,
                processingMode,
                Settings.EncryptNameMode,
                Settings.OverwriteMode,
                PasswordInputSource.Prompt("gui"),
                Password,
                string.IsNullOrWhiteSpace(resolvedKeyFilePath) ? null : new FilePath(resolvedKeyFilePath),
                HighSecurityModeEnabled,
                null,
                Settings.LogLevel,
                false,
                true,
                false,
                HighSecurityModeEnabled),
            DateTimeOffset.UtcNow);
    }

    protected override async Task BeforeExecutionAsync()
    {
        // Any checked folder switches ZipBeforeEncrypt on so the UI shows that zipping will
        // happen; nothing here switches it back off later.
        if (CheckedPaths.Any(Directory.Exists))
        {
            ZipBeforeEncrypt = true;
            RaisePropertyChanged(nameof(FolderProtectionDescription));
        }

        if (HighSecurityModeEnabled)
        {
            // ConfigureAwait(true) resumes on the captured context, so later work after the await
            // stays on the UI thread.
            var confirmed = await _keyFileWarningService.ConfirmAsync(default).ConfigureAwait(true);
            if (!confirmed)
            {
                // Declining the warning ends the method with OperationCanceledException instead of
                // returning normally.
                throw new OperationCanceledException("Key file warning was cancelled.");
            }
        }
    }

    private void GeneratePassword()
    {
        // The length and character-class switches come from this tab, while
        // ExcludeSimilarCharacters comes only from settings.
        Password = _passwordGeneratorService.Generate(
            new PasswordGenerationOptions(GeneratedLength, IncludeUpper, IncludeLower, IncludeDigits, IncludeSymbols, Settings.PasswordGeneration.ExcludeSimilarCharacters));
        // Copying into the confirmation lets a generated password pass the equality check at once,
        // without retyping it.
        ConfirmPassword = Password;
    }

    private async Task CopyPasswordAsync()
    {
        // The clipboard is cleared after the number of seconds set in settings, and the toast is
        // shown only after the copy call completes.
        await _clipboardService.CopyAsync(Password, Settings.ClipboardAutoClearSeconds).ConfigureAwait(true);
        await _toastNotificationService.ShowAsync("パスワードをコピーしました", Settings.ToastDurationMilliseconds).ConfigureAwait(true);
    }

    private void BrowseKeyFileDirectory()
    {
        // The picker opens at the key-file directory, or at the output folder when that is blank,
        // which matches the fallback in CreateRequest.
        var picked = FileDialogService.PickFolder("鍵ファイルの保存先フォルダを選択", string.IsNullOrWhiteSpace(KeyFileDirectory) ? OutputPath : KeyFileDirectory);
        if (!string.IsNullOrWhiteSpace(picked))
        {
            KeyFileDirectory = picked;
        }
    }

    private void BrowseOutputPath()
    {
        // A null or blank result from the picker leaves OutputPath unchanged.
        var picked = FileDialogService.PickFolder("暗号化ファイルの出力先フォルダを選択", OutputPath);
        if (!string.IsNullOrWhiteSpace(picked))
        {
            OutputPath = picked;
        }
    }
}
