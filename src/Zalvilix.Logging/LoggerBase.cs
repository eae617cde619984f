/*
 * Turns shortcut calls into timestamped entries, drops those below the minimum level, masks the
 * rest and hands them to a subclass's Write. FormatEntry gives subclasses a shared one-line text
 * form.
 */
using Zalvilix.Core;

namespace Zalvilix.Logging;

public abstract class LoggerBase : ILogger
{
    protected LoggerBase(SensitiveDataMasker masker, LogLevel minimumLevel = LogLevel.Information)
    {
        Masker = masker;
        MinimumLevel = minimumLevel;
    }

    protected SensitiveDataMasker Masker { get; }

    protected LogLevel MinimumLevel { get; }

    public void Log(LogEntry entry)
    {
        // Entries ordered below MinimumLevel are dropped before masking, so Write never sees them.
        if (entry.Level < MinimumLevel)
        {
            return;
        }

        // Masking happens here, so every subclass receives the masked copy rather than the
        // caller's entry.
        Write(Masker.Mask(entry));
    }

    /// <summary>
    /// Each shortcut stamps the current UTC time and passes no exception, except Error, which
    /// passes its exception through.
    /// </summary>
    public void Debug(string message, IReadOnlyDictionary<string, string>? properties = null) =>
        Log(new LogEntry(DateTimeOffset.UtcNow, LogLevel.Debug, message, null, properties));

    public void Info(string message, IReadOnlyDictionary<string, string>? properties = null) =>
        Log(new LogEntry(DateTimeOffset.UtcNow, LogLevel.Information, message, null, properties));

    public void Warn(string message, IReadOnlyDictionary<string, string>? properties = null) =>
        Log(new LogEntry(DateTimeOffset.UtcNow, LogLevel.Warning, message, null, properties));

    public void Error(string message, Exception? exception = null, IReadOnlyDictionary<string, string>? properties = null) =>
        Log(new LogEntry(DateTimeOffset.UtcNow, LogLevel.Error, message, exception, properties));

    protected abstract void Write(LogEntry entry);

    protected static string FormatEntry(LogEntry entry)
    {
        // Produces e.g. "[<time>] WARNING disk low | drive=C | IOException: <masked message>",
        // with the level name upper-cased and the time in the "u" pattern.
        var builder = new System.Text.StringBuilder()
            .Append('[')
            .Append(entry.Timestamp.ToString("u"))
            .Append("] ")
            .Append(entry.Level.ToString().ToUpperInvariant())
            .Append(' ')
            .Append(entry.Message);

        if (entry.Properties is not null && entry.Properties.Count > 0)
        {
            builder.Append(" | ");
            builder.Append(string.Join(", ", entry.Properties.Select(kvp => $"{kvp.Key}={kvp.Value}")));
        }

        // Only the exception type and message are written; stack traces are omitted, and the
        // exception message is masked like the entry's message.
        if (entry.Exception is not null)
        {
            // A new masker is used because this static method cannot reach the instance's Masker.
            builder.Append(" | ")
                .Append(entry.Exception.GetType().Name)
                .Append(": ")
                .Append(new SensitiveDataMasker().MaskMessage(entry.Exception.Message));
        }

        return builder.ToString();
    }
}
