/*
 * Its OK button sets DialogResult to true, which closes a window shown modally.
 */
using System.Windows;

namespace Zalvilix.Gui;

public partial class KeyFileWarningDialog : Window
{
    public KeyFileWarningDialog()
    {
        InitializeComponent();
    }

    private void Ok_Click(object sender, RoutedEventArgs e) => DialogResult = true;
}
