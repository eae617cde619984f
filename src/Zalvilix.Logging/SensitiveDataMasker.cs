/*
 * Hides sensitive text in log entries: property values whose keys contain a marker word become
 * "***", and in messages marker assignments and the marker words are masked.
 */
using System.Text.RegularExpressions;

namespace Zalvilix.Logging;

public sealed class SensitiveDataMasker
{
    /// <summary>
    /// Matched case-insensitively as substrings, so keys such as "userPassword" or "API_TOKEN"
    /// count.
    /// </summary>
    private static readonly string[] SensitivePropertyMarkers =
    [
        "password",
        "keymaterial",
        "key_material",
        "secret",
        "token"
    ];

    public string Mask(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        if (value.Length <= 4)
        {
            return "***";
        }

        // Keeps two characters at each end, e.g. "abcdefgh" becomes "ab***gh"; strings of four or
        // fewer characters are fully hidden.
        return value[..2] + "***" + value[^2..];
    }

    public IReadOnlyDictionary<string, string> MaskProperties(IReadOnlyDictionary<string, string>? properties)
    {
        if (properties is null || properties.Count == 0)
        {
            return properties!;
        }

        // With this case-insensitive comparer, keys differing only in case collapse into one, the
        // later value winning.
        var masked = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var (key, value) in properties)
        {
            var shouldMask = SensitivePropertyMarkers.Any(marker => key.Contains(marker, StringComparison.OrdinalIgnoreCase));
            masked[key] = shouldMask ? "***" : value;
        }

        return masked;
    }

    public LogEntry Mask(LogEntry entry) =>
        entry with
        {
            Message = MaskMessage(entry.Message),
            Properties = MaskProperties(entry.Properties)
        };

    public string MaskMessage(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return string.Empty;
        }

        var masked = message;

        foreach (var marker in SensitivePropertyMarkers)
        {
            // Hides a value given after the marker with "=" or ":", then the marker word itself, e.g.
            // "Password=x; id=y" becomes "p***=***; id=y".
            masked = Regex.Replace(masked, $@"({marker}\w*\s*[=:]\s*)[^\s,;]+", "$1***", RegexOptions.IgnoreCase);
            // Runs after the regex so the assignment pattern can still match the full marker word.
            masked = masked.Replace(marker, $"{marker[0]}***", StringComparison.OrdinalIgnoreCase);
        }

        return masked;
    }
}
