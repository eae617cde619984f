using Zalvilix.Core;

namespace Zalvilix.Gui.Models;

/// <summary>
/// Settings saved as JSON by AppSettingsStore; the defaults let a first start run without any
/// setup.
/// </summary>
public sealed class AppSettings
{
    public string DefaultOutputDirectory { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Zalvilix");
    public string DefaultTab { get; set; } = "Encrypt";
    public NameMode EncryptNameMode { get; set; } = NameMode.SuffixTimestamp;
    public NameMode DecryptNameMode { get; set; } = NameMode.RestoreOriginal;
    public OverwriteMode OverwriteMode { get; set; } = OverwriteMode.Ask;
    public LogLevel LogLevel { get; set; } = LogLevel.Information;
    public bool ConfirmBeforeExecution { get; set; } = true;
    public bool LogPanelInitiallyExpanded { get; set; }
    public bool PasswordVisibleByDefault { get; set; }
    public PasswordGenerationOptions PasswordGeneration { get; set; } = new(20, true, true, true, true, true);
    public int ClipboardAutoClearSeconds { get; set; } = 30;
    public int ToastDurationMilliseconds { get; set; } = 2500;

    /// <summary>
    /// A shallow copy is enough, because PasswordGeneration is an immutable record.
    /// </summary>
    public AppSettings Clone() => (AppSettings)MemberwiseClone();
}

public sealed record PasswordGenerationOptions(
    int Length,
    bool IncludeUppercase,
    bool IncludeLowercase,
    bool IncludeDigits,
    bool IncludeSymbols,
    bool ExcludeSimilarCharacters);
