/*
 * Hosts the main view model and turns its requests into windows owned by this one: result and
 * error dialogs, settings, help, and a confirmed visit to the official site. Drop handlers pass
 * every dropped path to the encrypt and compress tabs and only the first to the decrypt and
 * extract tabs. Password boxes are synced both ways, by reflection, with the tab property named in
 * their Tag. Tree views forward check clicks and selection to the tab held in their Tag.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Zalvilix.Gui.Services;
using Zalvilix.Gui.ViewModels;

namespace Zalvilix.Gui;

public partial class MainWindow : Window
{
    private readonly MainViewModel _viewModel;

    public MainWindow()
    {
        InitializeComponent();
        _viewModel = new MainViewModel();
        DataContext = _viewModel;

        // Each dialog gets Owner = this and is opened with ShowDialog, so it stays above this
        // window and blocks it until closed.
        _viewModel.ResultDialogRequested += vm =>
        {
            var dialog = new ResultDialog
            {
                Owner = this,
                DataContext = vm
            };
            dialog.ShowDialog();
        };

        _viewModel.ErrorDialogRequested += (message, detail) =>
        {
            var dialog = new ErrorDialog();
            // The content is set before ShowDialog because ShowDialog doesn't return until the
            // dialog closes.
            dialog.SetContent(message, detail);
            dialog.Owner = this;
            dialog.ShowDialog();
        };

        _viewModel.OpenSettingsRequested += OpenSettings;
        _viewModel.OpenHelpRequested += OpenHelp;
        _viewModel.OpenOfficialSiteRequested += OpenOfficialSite;
    }

    private void OpenSettings()
    {
        // A settings view model is requested from the main view model each time the window opens.
        var window = new SettingsWindow
        {
            Owner = this,
            DataContext = _viewModel.CreateSettingsViewModel()
        };
        window.ShowDialog();
    }

    private void OpenHelp()
    {
        var window = new HelpWindow
        {
            Owner = this,
            DataContext = _viewModel.CreateHelpViewModel()
        };
        window.ShowDialog();
    }

    private void OpenOfficialSite()
    {
        var answer = MessageBox.Show(
            this,
            "最新情報や更新版は公式サイトで確認できます。\nOK を押すと既定のブラウザで公式サイトを開きます。",
            "更新確認",
            MessageBoxButton.OKCancel,
            MessageBoxImage.Information);

        // Any answer other than OK, including closing the box, leaves the browser unopened.
        if (answer != MessageBoxResult.OK)
        {
            return;
        }

        new ShellOpenService().OpenUrl("https://www.vendor.example/");
    }

    private static IEnumerable<string> ExtractDropPaths(DragEventArgs e)
    {
        // GetData gives null when the drop holds no file list, and the empty array then stands in,
        // so handlers get an empty sequence instead of null.
        return e.Data.GetData(DataFormats.FileDrop) as string[] ?? [];
    }

    private void EncryptDrop(object sender, DragEventArgs e)
    {
        _viewModel.EncryptTab.AddPaths(ExtractDropPaths(e));
    }

    private void CompressDrop(object sender, DragEventArgs e)
    {
        _viewModel.CompressTab.AddPaths(ExtractDropPaths(e));
    }

    private void DecryptDrop(object sender, DragEventArgs e)
    {
        // A drop of three files sets the input to the first path and ignores the other two; an
        // empty drop gives null and nothing is set.
        var path = ExtractDropPaths(e).FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(path))
        {
            _viewModel.DecryptTab.SetInputFile(path);
        }
    }

    private void ExtractDrop(object sender, DragEventArgs e)
    {
        var path = ExtractDropPaths(e).FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(path))
        {
            _viewModel.ExtractTab.SetInputFile(path);
        }
    }

    /// <summary>
    /// A PasswordBox cannot be bound, so its text is copied into the tab view model's property
    /// named by its Tag.
    /// </summary>
    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        // The pattern needs a non-null DataContext and a string Tag; an unknown property name
        // makes GetProperty return null, and the copy is skipped.
        if (sender is PasswordBox { DataContext: { } tab, Tag: string property } box)
        {
            tab.GetType().GetProperty(property)?.SetValue(tab, box.Password);
        }
    }

    /// <summary>
    /// The other way: when the tab view model's property changes, for example after a generated
    /// password or a clear, the box shows the new value.
    /// </summary>
    private void PasswordBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is PasswordBox { Tag: string property } box && e.NewValue is INotifyPropertyChanged tab)
        {
            tab.PropertyChanged += (_, args) =>
            {
                // The inequality check skips a value the box already shows, such as one
                // PasswordChanged just copied in, so the two handlers don't keep setting each
                // other.
                if (args.PropertyName == property && tab.GetType().GetProperty(property)?.GetValue(tab) is string value && value != box.Password)
                {
                    box.Password = value;
                }
            };
        }
    }

    /// <summary>
    /// A check box ticked in the tree has already set its node through the binding; the tab then
    /// refreshes its commands and readiness text.
    /// </summary>
    private void TargetTree_CheckClick(object sender, RoutedEventArgs e)
    {
        // OriginalSource limits the refresh to clicks that came from a check box inside the tree.
        if (sender is TreeView { Tag: BaseTabViewModel tab } && e.OriginalSource is CheckBox)
        {
            tab.NotifyCommandStates();
        }
    }

    private void TargetTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (sender is not TreeView { Tag: var tab })
        {
            return;
        }

        // Each tab type has its own SelectedNode, so the switch sets it per type; a selection that
        // isn't a TargetNodeViewModel sets null, and a Tag of any other type is ignored.
        switch (tab)
        {
            case EncryptTabViewModel encryptTab:
                encryptTab.SelectedNode = e.NewValue as TargetNodeViewModel;
                break;
            case DecryptTabViewModel decryptTab:
                decryptTab.SelectedNode = e.NewValue as TargetNodeViewModel;
                break;
            case CompressTabViewModel compressTab:
                compressTab.SelectedNode = e.NewValue as TargetNodeViewModel;
                break;
            case ExtractTabViewModel extractTab:
                extractTab.SelectedNode = e.NewValue as TargetNodeViewModel;
                break;
        }
    }
}
