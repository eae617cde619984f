/*
 * Holds the shared state and commands for a tab that collects files and folders into a tree, runs
 * a job over the checked ones and offers retries. Paths come in through AddPaths or
 * ReplaceWithSinglePath, which build the nodes eagerly through CreateNode. ExecuteAsync then takes
 * CheckedPaths, asks for confirmation, lets the subclass prepare, builds the request through
 * CreateRequest and hands it to the execution service, copying progress into bindable properties
 * as it goes. Handling the outcome updates the retry plan and the execution state, and these
 * decide which retry and editing commands are enabled. Nearly every change ends in
 * NotifyCommandStates, so computed properties and command availability are read again.
 */
using System.IO;
using Zalvilix.Core;
using Zalvilix.Execution;
using Zalvilix.Gui.Infrastructure;
using Zalvilix.Gui.Models;
using Zalvilix.Gui.Services;

namespace Zalvilix.Gui.ViewModels;

public abstract class BaseTabViewModel : ObservableObject
{
    private readonly FileDialogService _fileDialogService;
    private readonly ToastNotificationService _toastNotificationService;
    private readonly ExecutionUiService _executionUiService;
    private readonly Action<JobResult, string> _showResult;
    private readonly Action<string, string?> _showError;
    private readonly Func<bool> _confirmExecution;
    private readonly Func<bool> _isUiLockedProvider;
    private readonly RetryStateController _retryStateController;
    private readonly ExecutionStateController _executionStateController;
    private readonly LogPanelViewModel _logPanelViewModel;
    private readonly SettingsProvider _settingsProvider;
    /// <summary>
    /// Replaced by a new coordinator at the start of each run; Cancel signals whichever one was
    /// created last and does nothing before the first run.
    /// </summary>
    private CancellationCoordinator? _cancellationCoordinator;
    private int _completedCount;
    private int _totalCount;
    private double _progressValue;
    private TargetNodeViewModel? _selectedNode;
    /// <summary>
    /// One counter for every node this tab creates; it is never reset, not even when Targets is
    /// cleared, so AddedOrder keeps rising across adds and retries.
    /// </summary>
    private int _addedCounter;
    private string _outputPath = string.Empty;
    private string _currentItem = string.Empty;

    protected BaseTabViewModel(
        string title,
        FileDialogService fileDialogService,
        ToastNotificationService toastNotificationService,
        ExecutionUiService executionUiService,
        Action<JobResult, string> showResult,
        Action<string, string?> showError,
        Func<bool> confirmExecution,
        Func<bool> isUiLockedProvider,
        RetryStateController retryStateController,
        ExecutionStateController executionStateController,
        LogPanelViewModel logPanelViewModel,
        SettingsProvider settingsProvider)
    {
        Title = title;
        _fileDialogService = fileDialogService;
        _toastNotificationService = toastNotificationService;
        _executionUiService = executionUiService;
        _showResult = showResult;
        _showError = showError;
        _confirmExecution = confirmExecution;
        _isUiLockedProvider = isUiLockedProvider;
        _retryStateController = retryStateController;
        _executionStateController = executionStateController;
        _logPanelViewModel = logPanelViewModel;
        _settingsProvider = settingsProvider;

        // Every editing command is gated by CanEdit, so all of them turn off while a job runs or
        // the external lock is on; their availability is only read again when NotifyCommandStates
        // fires.
        AddFilesCommand = new RelayCommand(AddFiles, CanEdit);
        AddFoldersCommand = new RelayCommand(AddFolders, CanEdit);
        RemoveCommand = new RelayCommand(RemoveSelected, () => CanEdit() && SelectedNode is not null);
        SelectAllCommand = new RelayCommand(() => SetAllChecks(true), CanEdit);
        ClearAllCommand = new RelayCommand(() => SetAllChecks(false), CanEdit);
        SelectedOnCommand = new RelayCommand(() => SetSelectedChecks(true), () => CanEdit() && SelectedNode is not null);
        SelectedOffCommand = new RelayCommand(() => SetSelectedChecks(false), () => CanEdit() && SelectedNode is not null);
        // Moving is offered only for roots, but this condition is also true when nothing is
        // selected, which is why MoveUp and MoveDown check SelectedNode again.
        MoveUpCommand = new RelayCommand(MoveUp, () => CanEdit() && SelectedNode?.Parent is null);
        MoveDownCommand = new RelayCommand(MoveDown, () => CanEdit() && SelectedNode?.Parent is null);
        SortByNameCommand = new RelayCommand(() => SortRoots(node => node.Name), CanEdit);
        SortByTypeCommand = new RelayCommand(() => SortRoots(node => node.ItemType), CanEdit);
        RestoreOrderCommand = new RelayCommand(() => SortRoots(node => node.AddedOrder), CanEdit);
        ExecuteCommand = new AsyncRelayCommand(ExecuteAsync, CanExecuteCore);
        CancelCommand = new RelayCommand(Cancel, () => _executionStateController.IsRunning);
        // Retry commands need a plan from the last run with at least one path of their kind; a
        // null plan or a null list counts as none.
        RetryFailedCommand = new AsyncRelayCommand(() => RetryAsync(includeUnprocessed: false), () => _retryStateController.LastRetryPlan?.FailedPaths?.Count > 0 && CanEdit());
        RetryUnprocessedCommand = new AsyncRelayCommand(() => RetryAsync(includeUnprocessed: true), () => _retryStateController.LastRetryPlan?.UnprocessedPaths?.Count > 0 && CanEdit());
        // Assigned last because the setter calls NotifyCommandStates, which touches every command
        // and would fail on one not yet created.
        OutputPath = settingsProvider.Settings.DefaultOutputDirectory;
    }

    public string Title { get; }
    public ObservableRangeCollection<TargetNodeViewModel> Targets { get; } = [];
    public RelayCommand AddFilesCommand { get; }
    public RelayCommand AddFoldersCommand { get; }
    public RelayCommand RemoveCommand { get; }
    public RelayCommand SelectAllCommand { get; }
    public RelayCommand ClearAllCommand { get; }
    public RelayCommand SelectedOnCommand { get; }
    public RelayCommand SelectedOffCommand { get; }
    public RelayCommand MoveUpCommand { get; }
    public RelayCommand MoveDownCommand { get; }
    public RelayCommand SortByNameCommand { get; }
    public RelayCommand SortByTypeCommand { get; }
    public RelayCommand RestoreOrderCommand { get; }
    public AsyncRelayCommand ExecuteCommand { get; }
    public RelayCommand CancelCommand { get; }
    public AsyncRelayCommand RetryFailedCommand { get; }
    public AsyncRelayCommand RetryUnprocessedCommand { get; }

    public string OutputPath
    {
        get => _outputPath;
        set
        {
            if (SetProperty(ref _outputPath, value))
            {
                // Any change to the output path puts the execution state back to editing.
                _executionStateController.SetEditing();
                NotifyCommandStates();
            }
        }
    }

    public string CurrentItem
    {
        get => _currentItem;
        set => SetProperty(ref _currentItem, value);
    }

    public int CompletedCount
    {
        get => _completedCount;
        set => SetProperty(ref _completedCount, value);
    }

    public int TotalCount
    {
        get => _totalCount;
        set => SetProperty(ref _totalCount, value);
    }

    public double ProgressValue
    {
        get => _progressValue;
        set => SetProperty(ref _progressValue, value);
    }

    public TargetNodeViewModel? SelectedNode
    {
        get => _selectedNode;
        set
        {
            if (SetProperty(ref _selectedNode, value))
            {
                NotifyCommandStates();
                OnSelectionChanged();
            }
        }
    }

    /// <summary>
    /// A null lock provider counts as unlocked.
    /// </summary>
    public bool IsLocked => _executionStateController.IsRunning || (_isUiLockedProvider?.Invoke() ?? false);

    /// <summary>
    /// Recomputed on every read by flattening all roots. Only nodes whose IsChecked is exactly true
    /// count, and paths that differ only in case collapse into one, so C:\Data\a.txt and
    /// c:\data\A.TXT give a single entry.
    /// </summary>
    public IReadOnlyList<string> CheckedPaths => Targets
        .SelectMany(root => root.Flatten())
        .Where(node => node.IsChecked == true)
        .Select(node => node.FullPath)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToArray();

    public bool HasTargets => Targets.Count > 0;
    /// <summary>
    /// Checks the file system for each checked path on every read.
    /// </summary>
    public bool HasDirectoryTargets => CheckedPaths.Any(Directory.Exists);
    public string ExecutionReadinessMessage => GetExecutionReadinessMessage();

    public bool HasRetryableFailures => _retryStateController.LastRetryPlan?.FailedPaths?.Count > 0;
    public bool HasRetryableUnprocessed => _retryStateController.LastRetryPlan?.UnprocessedPaths?.Count > 0;
    protected AppSettings Settings => _settingsProvider.Settings;
    protected FileDialogService FileDialogService => _fileDialogService;

    public void AddPaths(IEnumerable<string> paths)
    {
        var duplicatePaths = new List<string>();
        // Blank entries are dropped and the rest are made absolute, so relative paths resolve
        // against the current directory. An invalid path makes GetFullPath throw out of this
        // method, and the paths before it stay added.
        foreach (var path in paths.Where(path => !string.IsNullOrWhiteSpace(path)).Select(Path.GetFullPath))
        {
            // Compares against the whole flattened tree, so a file that already sits under an
            // added folder is rejected. A path repeated in the same batch is also caught, because
            // each node is added before the next path is checked.
            var exists = Targets.SelectMany(root => root.Flatten()).Any(existing => string.Equals(existing.FullPath, path, StringComparison.OrdinalIgnoreCase));
            if (exists)
            {
                duplicatePaths.Add(path);
                continue;
            }

            Targets.Add(CreateNode(path, null));
        }

        if (duplicatePaths.Count > 0)
        {
            // The toast is not awaited, and one notice covers any number of skipped duplicates.
            _ = _toastNotificationService.ShowAsync("重複する項目は追加されませんでした", Settings.ToastDurationMilliseconds);
        }

        NotifyCommandStates();
    }

    protected void ReplaceWithSinglePath(string path)
    {
        // A blank path clears the tree instead of adding a node.
        if (string.IsNullOrWhiteSpace(path))
        {
            Targets.Reset([]);
            SelectedNode = null;
            NotifyCommandStates();
            return;
        }

        var fullPath = Path.GetFullPath(path);
        Targets.Reset([CreateNode(fullPath, null)]);
        // The new root becomes the selection, so OnSelectionChanged runs for it.
        SelectedNode = Targets.FirstOrDefault();
        NotifyCommandStates();
    }

    public void SyncLogs(IEnumerable<Zalvilix.Logging.LogEntry> entries) => _logPanelViewModel.Sync(entries);

    protected virtual void OnSelectionChanged()
    {
    }

    protected virtual void AfterExecution(JobResult result)
    {
    }

    /// <summary>
    /// An override that throws OperationCanceledException stops the run before it starts; any other
    /// exception propagates out of ExecuteAsync.
    /// </summary>
    protected virtual Task BeforeExecutionAsync()
        => Task.CompletedTask;

    /// <summary>
    /// Builds the whole subtree eagerly and recursively, folders first and then files, each in
    /// enumeration order. Every node takes the next _addedCounter value, so RestoreOrder goes back
    /// to the order the roots were added. An unreadable directory will throw out of this call; a
    /// path that no longer exists becomes a file node with no size.
    /// </summary>
    private TargetNodeViewModel CreateNode(string path, TargetNodeViewModel? parent)
    {
        var isDirectory = Directory.Exists(path);
        var node = new TargetNodeViewModel(
            path,
            isDirectory ? "フォルダ" : "ファイル",
            isDirectory || !File.Exists(path) ? null : new FileInfo(path).Length,
            _addedCounter++,
            parent)
        {
            IsExpanded = false
        };

        if (isDirectory)
        {
            foreach (var childDirectory in Directory.EnumerateDirectories(path))
            {
                node.Children.Add(CreateNode(childDirectory, node));
            }

            foreach (var childFile in Directory.EnumerateFiles(path))
            {
                node.Children.Add(CreateNode(childFile, node));
            }
        }

        return node;
    }

    private async Task ExecuteAsync()
    {
        // Paths are captured once, before confirmation, so the request covers exactly what was
        // checked when the command ran.
        var checkedPaths = CheckedPaths;
        if (checkedPaths.Count == 0)
        {
            _showError("対象を選択してください。", null);
            return;
        }

        if (!_confirmExecution())
        {
            return;
        }

        try
        {
            // ConfigureAwait(true) resumes on the context the command started on, so the property
            // and command updates after each await run there.
            await BeforeExecutionAsync().ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // A cancelled preparation leaves the execution state untouched: the run is never
            // marked running and no coordinator is created.
            CurrentItem = "処理を開始しませんでした。設定内容を確認してください。";
            NotifyCommandStates();
            return;
        }

        // Marking the run as running before notifying turns editing off and Cancel on before any
        // work starts.
        _executionStateController.SetRunning();
        NotifyCommandStates();
        TotalCount = checkedPaths.Count;
        CompletedCount = 0;
        ProgressValue = 0;
        CurrentItem = "処理を開始しています。";

        _cancellationCoordinator = new CancellationCoordinator();
        try
        {
            var request = CreateRequest(checkedPaths);
            var progress = new ProgressReporter(progress =>
            {
                CurrentItem = progress.CurrentItem;
                CompletedCount = progress.CompletedItems;
                TotalCount = progress.TotalItems;
                // Percent complete, guarded against a zero total: 3 of 8 items gives 37.5, and 0
                // of 0 gives 0 instead of NaN.
                ProgressValue = progress.TotalItems == 0 ? 0 : (double)progress.CompletedItems / progress.TotalItems * 100d;
            });

            var result = await _executionUiService.ExecuteAsync(request, progress, _cancellationCoordinator.Token).ConfigureAwait(true);
            // The final count comes from the summary, not from the last progress report;
            // ProgressValue is set to 100 whatever the outcome, even after a cancellation.
            CompletedCount = result.Summary.SucceededItems + result.Summary.FailedItems + result.Summary.SkippedItems;
            ProgressValue = 100;
            CurrentItem = result.Outcome switch
            {
                JobOutcome.Succeeded => "すべての処理が完了しました。",
                JobOutcome.PartiallySucceeded => "一部の対象を処理できませんでした。",
                JobOutcome.Cancelled => "処理をキャンセルしました。",
                _ => "処理を完了できませんでした。"
            };

            // The retry plan is updated before the finally block notifies, so the retry commands
            // see the new plan; AfterExecution runs before the result is shown.
            _retryStateController.Update(result);
            _executionStateController.Complete(result.Outcome);
            _logPanelViewModel.ApplyOutcome(result.Outcome);
            AfterExecution(result);
            _showResult(result, OutputPath);
        }
        catch (Exception ex)
        {
            // An exception from building the request or from executing ends as Failed and leaves
            // the retry plan as it was, so the previous run's plan stays available.
            _executionStateController.Complete(JobOutcome.Failed);
            _showError("実行中に問題が発生しました。詳細はログをご確認ください。", ex.ToString());
        }
        finally
        {
            // Runs after both the normal path and the error path, so command states match the
            // final execution state.
            NotifyCommandStates();
        }
    }

    protected abstract bool CanExecuteCore();

    protected abstract string GetExecutionReadinessMessage();

    protected abstract JobRequest CreateRequest(IReadOnlyList<string> paths);

    private async Task RetryAsync(bool includeUnprocessed)
    {
        var plan = _retryStateController.LastRetryPlan;
        if (plan is null)
        {
            return;
        }

        _executionStateController.State = GuiExecutionState.RetryPreparing;
        // Picks the unprocessed or the failed paths from the plan; a missing list counts as empty.
        var source = includeUnprocessed ? plan.UnprocessedPaths ?? Array.Empty<string>() : plan.FailedPaths ?? Array.Empty<string>();
        // The tree is replaced, not added to, so only the retry paths remain; AddPaths then
        // rebuilds the nodes and drops blank entries.
        Targets.Reset([]);
        AddPaths(source);
        CurrentItem = includeUnprocessed ? "未処理の対象を再実行できるよう準備しました。" : "失敗した対象を再実行できるよう準備しました。";
        // The retry goes through the normal run, which reads CheckedPaths again and asks for
        // confirmation again.
        await ExecuteAsync().ConfigureAwait(true);
    }

    private void Cancel()
    {
        // State and message change before the token is signalled; if no run has started, the
        // coordinator is null and only the state and message change.
        _executionStateController.SetCancelPending();
        CurrentItem = "キャンセル要求を受け付けました。安全な区切りで停止します。";
        _cancellationCoordinator?.Cancel();
        NotifyCommandStates();
    }

    private void AddFiles()
    {
        AddPaths(_fileDialogService.PickFiles("対象ファイルを選択", "All files|*.*"));
    }

    private void AddFolders()
    {
        AddPaths(_fileDialogService.PickFolders("対象フォルダを選択"));
    }

    private void RemoveSelected()
    {
        if (SelectedNode is null)
        {
            return;
        }

        // The node and its parent are taken first: removing the node makes the tree select
        // another one, which changes SelectedNode.
        var node = SelectedNode;
        var parent = node.Parent;
        if (parent is null)
        {
            Targets.Remove(node);
        }
        else
        {
            parent.Children.Remove(node);
            // Removing a child can change the mix of checked children, so the parent's check state
            // is recomputed from those that remain.
            parent.RefreshCheckStateFromChildren();
        }

        // The selection is cleared after removal, whatever the tree selected in the meantime.
        SelectedNode = null;
        NotifyCommandStates();
    }

    private void SetAllChecks(bool value)
    {
        // Only root nodes are set here.
        foreach (var node in Targets)
        {
            node.IsChecked = value;
        }

        NotifyCommandStates();
    }

    private void SetSelectedChecks(bool value)
    {
        if (SelectedNode is null)
        {
            return;
        }

        SelectedNode.IsChecked = value;
        NotifyCommandStates();
    }

    private void MoveUp()
    {
        if (SelectedNode is null || SelectedNode.Parent is not null)
        {
            return;
        }

        var index = Targets.IndexOf(SelectedNode);
        // Index 0 is already first, and -1 means the node is not among the roots in Targets.
        if (index <= 0)
        {
            return;
        }

        Targets.Move(index, index - 1);
    }

    private void MoveDown()
    {
        if (SelectedNode is null || SelectedNode.Parent is not null)
        {
            return;
        }

        var index = Targets.IndexOf(SelectedNode);
        // -1 means the node is not a root, and the last index cannot move down.
        if (index < 0 || index == Targets.Count - 1)
        {
            return;
        }

        Targets.Move(index, index + 1);
    }

    private void SortRoots<TKey>(Func<TargetNodeViewModel, TKey> keySelector)
    {
        // OrderBy is stable and sorts only the roots, leaving children where they are; Reset swaps
        // in the whole list at once. Sorting by AddedOrder restores the insertion order, because
        // roots got rising numbers as they were created.
        Targets.Reset(Targets.OrderBy(keySelector).ToArray());
    }

    private bool CanEdit() => !IsLocked;

    /// <summary>
    /// The computed properties have no setters, so they are announced here by name; subclasses add
    /// their own commands through NotifyAdditionalCommandStates, which is called last.
    /// </summary>
    public void NotifyCommandStates()
    {
        RaisePropertyChanged(nameof(IsLocked));
        RaisePropertyChanged(nameof(CheckedPaths));
        RaisePropertyChanged(nameof(HasTargets));
        RaisePropertyChanged(nameof(HasDirectoryTargets));
        RaisePropertyChanged(nameof(ExecutionReadinessMessage));
        RaisePropertyChanged(nameof(HasRetryableFailures));
        RaisePropertyChanged(nameof(HasRetryableUnprocessed));

        AddFilesCommand.NotifyCanExecuteChanged();
        AddFoldersCommand.NotifyCanExecuteChanged();
        RemoveCommand.NotifyCanExecuteChanged();
        SelectAllCommand.NotifyCanExecuteChanged();
        ClearAllCommand.NotifyCanExecuteChanged();
        SelectedOnCommand.NotifyCanExecuteChanged();
        SelectedOffCommand.NotifyCanExecuteChanged();
        MoveUpCommand.NotifyCanExecuteChanged();
        MoveDownCommand.NotifyCanExecuteChanged();
        SortByNameCommand.NotifyCanExecuteChanged();
        SortByTypeCommand.NotifyCanExecuteChanged();
        RestoreOrderCommand.NotifyCanExecuteChanged();
        ExecuteCommand.NotifyCanExecuteChanged();
        CancelCommand.NotifyCanExecuteChanged();
        RetryFailedCommand.NotifyCanExecuteChanged();
        RetryUnprocessedCommand.NotifyCanExecuteChanged();
        NotifyAdditionalCommandStates();
    }

    public virtual void NotifyAdditionalCommandStates()
    {
    }
}
