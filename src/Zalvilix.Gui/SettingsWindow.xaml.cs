using System.Windows;

namespace Zalvilix.Gui;

/// <summary>
/// Edits a SettingsViewModel given as DataContext; Save writes and applies the settings.
/// </summary>
public partial class SettingsWindow : Window
{
    public SettingsWindow()
    {
        InitializeComponent();
    }
}
