/*
 * Builds and wires the main window's object graph. Settings are loaded once into a
 * SettingsProvider, and a composite logger writes to both the console and an in-memory buffer. The
 * four tab view models share one execution-state controller, one retry controller, the log panel
 * and the settings provider. The tabs also receive callbacks for confirming, checking busy state
 * and showing result or error dialogs. Windows for settings, help, results and errors are not
 * opened here: events are raised for a subscriber to handle. Header and status text is derived
 * from the execution state, and RefreshLogs copies buffered log entries into the panel.
 */
using Zalvilix.Core;
using Zalvilix.Gui.Infrastructure;
using Zalvilix.Gui.Models;
using Zalvilix.Gui.Services;
using Zalvilix.Logging;
using System.Reflection;
using System.Windows;

namespace Zalvilix.Gui.ViewModels;

public sealed class MainViewModel : ObservableObject
{
    private readonly AppSettingsStore _settingsStore;
    private readonly FileDialogService _fileDialogService;
    private readonly ToastNotificationService _toastNotificationService;
    private readonly ShellOpenService _shellOpenService;
    /// <summary>
    /// Kept separately from the composite so RefreshLogs can read its buffered Entries.
    /// </summary>
    private readonly UiBufferLogger _uiBufferLogger;
    private readonly CompositeLogger _logger;
    private readonly SettingsProvider _settingsProvider;
    private object? _selectedTab;
    private int _selectedTabIndex;
    /// <summary>
    /// Passed to every tab, so a run started in any tab makes IsBusy and IsTabSwitchEnabled reflect
    /// it for all of them.
    /// </summary>
    private readonly ExecutionStateController _executionStateController = new();
    private readonly RetryStateController _retryStateController = new();

    public MainViewModel()
    {
        _settingsStore = new AppSettingsStore();
        _settingsProvider = new SettingsProvider(_settingsStore.Load());
        _toastNotificationService = new ToastNotificationService();
        // The log level is passed as a value at construction. Replacing the provider's settings
        // after a save does not reach these loggers through this class.
        _uiBufferLogger = new UiBufferLogger(new SensitiveDataMasker(), _settingsProvider.Settings.LogLevel);
        _logger = new CompositeLogger(new ConsoleLogger(new SensitiveDataMasker(), _settingsProvider.Settings.LogLevel), _uiBufferLogger);
        // Any change on the controller re-raises all five derived state properties, because none
        // of them is stored here and bindings would otherwise stay stale.
        _executionStateController.PropertyChanged += (_, _) =>
        {
            RaisePropertyChanged(nameof(State));
            RaisePropertyChanged(nameof(StateDescription));
            RaisePropertyChanged(nameof(HeaderStateDescription));
            RaisePropertyChanged(nameof(IsHeaderStateVisible));
            RaisePropertyChanged(nameof(IsTabSwitchEnabled));
        };
        _fileDialogService = new FileDialogService();
        _shellOpenService = new ShellOpenService();
        var logPanelStateController = new LogPanelStateController { IsExpanded = _settingsProvider.Settings.LogPanelInitiallyExpanded };
        LogPanel = new LogPanelViewModel(logPanelStateController);
        var executionUiService = new ExecutionUiService(_logger, new GuiOverwriteConfirmationService());
        var clipboardService = new ClipboardService(new UiDispatcherService());
        var passwordGeneratorService = new PasswordGeneratorService();
        var keyFileWarningService = new KeyFileWarningService();
        // ShowResultDialog, ShowErrorDialog, ConfirmExecution and IsBusy are passed as delegates,
        // so the tabs call back into this view model without holding a reference to it.
        EncryptTab = new EncryptTabViewModel(_fileDialogService, _toastNotificationService, executionUiService, passwordGeneratorService, clipboardService, keyFileWarningService, ShowResultDialog, ShowErrorDialog, ConfirmExecution, IsBusy, _retryStateController, _executionStateController, LogPanel, _settingsProvider);
        DecryptTab = new DecryptTabViewModel(_fileDialogService, _toastNotificationService, executionUiService, ShowResultDialog, ShowErrorDialog, ConfirmExecution, IsBusy, _retryStateController, _executionStateController, LogPanel, _settingsProvider);
        CompressTab = new CompressTabViewModel(_fileDialogService, _toastNotificationService, executionUiService, ShowResultDialog, ShowErrorDialog, ConfirmExecution, IsBusy, _retryStateController, _executionStateController, LogPanel, _settingsProvider);
        ExtractTab = new ExtractTabViewModel(_fileDialogService, _toastNotificationService, executionUiService, ShowResultDialog, ShowErrorDialog, ConfirmExecution, IsBusy, _retryStateController, _executionStateController, LogPanel, _settingsProvider);
        // Maps the saved default-tab name to an index. Any other value, including null, falls to
        // 0.
        SelectedTabIndex = _settingsProvider.Settings.DefaultTab switch
        {
            "Decrypt" => 1,
            "Compress" => 2,
            "Extract" => 3,
            _ => 0
        };
        // Each command only raises its event, and it is disabled while a job is running.
        OpenSettingsCommand = new RelayCommand(() => OpenSettingsRequested?.Invoke(), () => !IsBusy());
        OpenHelpCommand = new RelayCommand(() => OpenHelpRequested?.Invoke(), () => !IsBusy());
        CheckUpdatesCommand = new RelayCommand(() => OpenOfficialSiteRequested?.Invoke(), () => !IsBusy());
    }

    public event Action<ResultDialogViewModel>? ResultDialogRequested;

    public event Action<string, string>? ErrorDialogRequested;

    public event Action? OpenSettingsRequested;

    public event Action? OpenHelpRequested;

    public event Action? OpenOfficialSiteRequested;

    public EncryptTabViewModel EncryptTab { get; }

    public DecryptTabViewModel DecryptTab { get; }

    public CompressTabViewModel CompressTab { get; }

    public ExtractTabViewModel ExtractTab { get; }

    public LogPanelViewModel LogPanel { get; }

    public ToastNotificationService Toasts => _toastNotificationService;

    public RelayCommand OpenSettingsCommand { get; }

    public RelayCommand OpenHelpCommand { get; }

    public RelayCommand CheckUpdatesCommand { get; }

    public object? SelectedTab
    {
        get => _selectedTab;
        set => SetProperty(ref _selectedTab, value);
    }

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set => SetProperty(ref _selectedTabIndex, value);
    }

    public bool IsTabSwitchEnabled => !_executionStateController.IsRunning;

    public GuiExecutionState State => _executionStateController.State;

    /// <summary>
    /// Any state not listed, such as a failure state, falls to the final generic message.
    /// </summary>
    public string StateDescription => State switch
    {
        GuiExecutionState.Initial => "対象を追加して準備を始めてください。",
        GuiExecutionState.Editing => "設定内容を確認しています。",
        GuiExecutionState.Ready => "実行できます。",
        GuiExecutionState.Running => "処理を実行しています。",
        GuiExecutionState.CancelPending => "キャンセル要求を受け付けました。",
        GuiExecutionState.Succeeded => "処理が完了しました。",
        GuiExecutionState.PartiallySucceeded => "一部の対象を処理できませんでした。",
        GuiExecutionState.Cancelled => "処理をキャンセルしました。",
        GuiExecutionState.RetryPreparing => "再実行の準備中です。",
        _ => "処理を完了できませんでした。"
    };

    /// <summary>
    /// Text appears in the header only while a job is Running or CancelPending; otherwise it is
    /// empty, which makes IsHeaderStateVisible false.
    /// </summary>
    public string HeaderStateDescription => State is GuiExecutionState.Running or GuiExecutionState.CancelPending ? StateDescription : string.Empty;

    public bool IsHeaderStateVisible => !string.IsNullOrWhiteSpace(HeaderStateDescription);

    public string DisplayVersion => "Version " + (Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.26");

    /// <summary>
    /// Copies the logger's buffer into the panel, then re-raises the state properties. The dialog
    /// helpers call it first so the log is current when a dialog appears.
    /// </summary>
    public void RefreshLogs()
    {
        LogPanel.Sync(_uiBufferLogger.Entries);
        RaisePropertyChanged(nameof(State));
        RaisePropertyChanged(nameof(IsTabSwitchEnabled));
        RaisePropertyChanged(nameof(StateDescription));
        RaisePropertyChanged(nameof(HeaderStateDescription));
        RaisePropertyChanged(nameof(IsHeaderStateVisible));
    }

    public SettingsViewModel CreateSettingsViewModel()
    {
        // The dialog edits a clone of the live settings, so unsaved edits never reach the
        // provider. This initializer also replaces the copy that SettingsViewModel loaded from the
        // store itself.
        var viewModel = new SettingsViewModel(_settingsStore, _fileDialogService)
        {
            Settings = _settingsProvider.Settings.Clone()
        };
        // On save, the provider takes the clone sent with Saved. The toast duration is read from
        // that new settings object.
        viewModel.Saved += settings =>
        {
            _settingsProvider.Settings = settings;
            _toastNotificationService.ShowAsync("設定を保存しました", settings.ToastDurationMilliseconds);
        };
        return viewModel;
    }

    public HelpViewModel CreateHelpViewModel() => new(new HelpContentProvider());

    private bool ConfirmExecution()
    {
        // When confirmation is turned off in settings, execution proceeds without asking.
        if (!_settingsProvider.Settings.ConfirmBeforeExecution)
        {
            return true;
        }

        var result = MessageBox.Show("この内容で実行しますか。", "CCNEX", MessageBoxButton.YesNo, MessageBoxImage.Question);
        // Closing the box without choosing Yes counts as declining.
        return result == MessageBoxResult.Yes;
    }

    private bool IsBusy() => _executionStateController.IsRunning;

    /// <summary>
    /// With no subscriber on the event, the logs are still refreshed but no dialog is shown.
    /// </summary>
    private void ShowResultDialog(JobResult result, string outputPath)
    {
        RefreshLogs();
        ResultDialogRequested?.Invoke(new ResultDialogViewModel(result, outputPath));
    }

    private void ShowErrorDialog(string message, string detail)
    {
        RefreshLogs();
        ErrorDialogRequested?.Invoke(message, detail);
    }

}
