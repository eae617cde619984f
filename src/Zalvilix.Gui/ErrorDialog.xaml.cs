using System.Windows;

namespace Zalvilix.Gui;

public partial class ErrorDialog : Window
{
    public ErrorDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The detail, such as an exception's text, sits in a collapsed expander; null leaves it empty.
    /// </summary>
    public void SetContent(string message, string? detail)
    {
        MessageText.Text = message;
        DetailText.Text = detail ?? string.Empty;
    }
}
