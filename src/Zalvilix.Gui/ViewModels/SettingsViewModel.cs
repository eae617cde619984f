/*
 * Lets the user edit application settings on a private copy of AppSettings. Save writes that copy
 * to AppSettingsStore and raises Saved with a further clone, which MainViewModel applies to its
 * live settings. Reset swaps in defaults and resets the store. The option lists pair display
 * labels with the values stored in settings for selection controls.
 */
using Zalvilix.Core;
using Zalvilix.Gui.Infrastructure;
using Zalvilix.Gui.Services;
using Zalvilix.Gui.Models;
using Zalvilix.Logging;
using Zalvilix.Execution;
using System.Diagnostics;

namespace Zalvilix.Gui.ViewModels;

public sealed class SettingsViewModel : ObservableObject
{
    private readonly AppSettingsStore _settingsStore;
    private readonly FileDialogService _fileDialogService;
    private AppSettings _settings;
    private SettingsCategory _selectedCategory;

    public SettingsViewModel(AppSettingsStore settingsStore, FileDialogService fileDialogService)
    {
        _settingsStore = settingsStore;
        _fileDialogService = fileDialogService;
        // This initial copy comes straight from the store. A caller can replace it through the
        // Settings setter, as MainViewModel does.
        _settings = settingsStore.Load().Clone();
        SaveCommand = new RelayCommand(Save);
        ResetCommand = new RelayCommand(Reset);
        BrowseDefaultOutputDirectoryCommand = new RelayCommand(BrowseDefaultOutputDirectory);
    }

    public event Action<AppSettings>? Saved;

    /// <summary>
    /// Returns every SettingsCategory value, in enum order, on each read.
    /// </summary>
    public Array Categories => Enum.GetValues(typeof(SettingsCategory));

    public IReadOnlyList<SelectionOption<string>> DefaultTabOptions { get; } =
    [
        new("暗号化", "Encrypt"),
        new("復号", "Decrypt"),
        new("圧縮", "Compress"),
        new("解凍", "Extract")
    ];

    /// <summary>
    /// Encryption offers no RestoreOriginal option, unlike decryption.
    /// </summary>
    public IReadOnlyList<SelectionOption<NameMode>> EncryptNameModeOptions { get; } =
    [
        new("末尾に日時を付ける", NameMode.SuffixTimestamp),
        new("末尾に suffix を付ける", NameMode.Suffix)
    ];

    /// <summary>
    /// Decryption adds RestoreOriginal as the first choice.
    /// </summary>
    public IReadOnlyList<SelectionOption<NameMode>> DecryptNameModeOptions { get; } =
    [
        new("元の名前に戻す", NameMode.RestoreOriginal),
        new("末尾に suffix を付ける", NameMode.Suffix),
        new("末尾に日時を付ける", NameMode.SuffixTimestamp)
    ];

    public IReadOnlyList<SelectionOption<OverwriteMode>> OverwriteModeOptions { get; } =
    [
        new("毎回確認する", OverwriteMode.Ask),
        new("既存ファイルはスキップする", OverwriteMode.Skip),
        new("既存ファイルを上書きする", OverwriteMode.Replace)
    ];

    public IReadOnlyList<SelectionOption<LogLevel>> LogLevelOptions { get; } =
    [
        new("情報", LogLevel.Information),
        new("警告", LogLevel.Warning),
        new("エラー", LogLevel.Error),
        new("デバッグ", LogLevel.Debug)
    ];

    public RelayCommand SaveCommand { get; }

    public RelayCommand ResetCommand { get; }

    public RelayCommand BrowseDefaultOutputDirectoryCommand { get; }

    public SettingsCategory SelectedCategory
    {
        get => _selectedCategory;
        set => SetProperty(ref _selectedCategory, value);
    }

    public AppSettings Settings
    {
        get => _settings;
        set => SetProperty(ref _settings, value);
    }

    private void Save()
    {
        _settingsStore.Save(Settings);
        // Sending a clone keeps the subscriber's object separate from the one this view model
        // keeps editing.
        Saved?.Invoke(Settings.Clone());
    }

    private void Reset()
    {
        // Reset does not raise Saved, so MainViewModel keeps its current settings until Save is
        // run.
        Settings = new AppSettings();
        _settingsStore.Reset();
    }

    private void BrowseDefaultOutputDirectory()
    {
        var directory = _fileDialogService.PickFolder("既定の出力先フォルダを選択してください", Settings.DefaultOutputDirectory);
        // A cancelled or blank selection leaves the current directory unchanged.
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Settings.DefaultOutputDirectory = directory;
            // Raised for the whole Settings object so bindings on it re-read the newly chosen
            // folder.
            RaisePropertyChanged(nameof(Settings));
        }
    }
}
