using Zalvilix.Gui.Models;

namespace Zalvilix.Gui.Services;

/// <summary>
/// Holds the live settings; replacing Settings after a save reaches every reader.
/// </summary>
public sealed class SettingsProvider
{
    public SettingsProvider(AppSettings settings) => Settings = settings;

    public AppSettings Settings { get; set; }
}
