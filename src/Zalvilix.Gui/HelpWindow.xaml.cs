/*
 * Shows the help window and, on a click, opens the view model's link through the shell service,
 * but only when the DataContext is a HelpViewModel whose link isn't blank.
 */
using System.Windows;
using Zalvilix.Gui.Services;
using Zalvilix.Gui.ViewModels;

namespace Zalvilix.Gui;

public partial class HelpWindow : Window
{
    private readonly ShellOpenService _shellOpenService = new();

    public HelpWindow()
    {
        InitializeComponent();
    }

    private void OpenLink_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is HelpViewModel viewModel && !string.IsNullOrWhiteSpace(viewModel.LinkUrl))
        {
            _shellOpenService.OpenUrl(viewModel.LinkUrl);
        }
    }
}
