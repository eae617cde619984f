/*
 * Persists application settings as indented JSON in one file. By default the file sits in a fixed
 * subfolder of the user's local application data; a path given to the constructor overrides that.
 * Save creates the folder first, and Reset deletes the file so the next Load returns fresh
 * defaults.
 */
using Zalvilix.Gui.Models;
using System.IO;
using System.Text.Json;

namespace Zalvilix.Gui.Services;

public sealed class AppSettingsStore
{
    private readonly string _settingsPath;

    public AppSettingsStore(string? settingsPath = null)
    {
        _settingsPath = settingsPath
            ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "JALVELIA",
                "settings.json");
    }

    public AppSettings Load()
    {
        if (!File.Exists(_settingsPath))
        {
            return new AppSettings();
        }

        var json = File.ReadAllText(_settingsPath);
        // A literal JSON null in the file yields defaults here, while malformed JSON throws
        // JsonException to the caller.
        return JsonSerializer.Deserialize<AppSettings>(json) ?? new AppSettings();
    }

    public void Save(AppSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_settingsPath)!);
        var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions
        {
            WriteIndented = true,
        });
        File.WriteAllText(_settingsPath, json);
    }

    public void Reset()
    {
        if (File.Exists(_settingsPath))
        {
            File.Delete(_settingsPath);
        }
    }
}
