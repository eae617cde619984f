using System.Windows;

namespace Zalvilix.Gui;

/// <summary>
/// Shows a ResultDialogViewModel given as DataContext.
/// </summary>
public partial class ResultDialog : Window
{
    public ResultDialog()
    {
        InitializeComponent();
    }
}
