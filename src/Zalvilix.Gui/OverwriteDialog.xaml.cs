using System.Windows;

namespace Zalvilix.Gui;

public partial class OverwriteDialog : Window
{
    public OverwriteDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Yes replaces, No skips; None, left when the window is closed, cancels the job.
    /// </summary>
    public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

    public void SetContent(string inputPath, string outputPath)
    {
        InputText.Text = "対象: " + inputPath;
        OutputText.Text = "出力先: " + outputPath;
    }

    private void Choose_Click(object sender, RoutedEventArgs e)
    {
        Result = (MessageBoxResult)((FrameworkElement)sender).Tag;
        Close();
    }
}
