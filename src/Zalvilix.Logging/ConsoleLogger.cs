using Zalvilix.Core;

namespace Zalvilix.Logging;

/// <summary>
/// Console logger that always masks.
/// Error levels are written to stderr, the others to stdout.
/// </summary>
public sealed class ConsoleLogger : LoggerBase
{
    public ConsoleLogger(SensitiveDataMasker masker, LogLevel minimumLevel = LogLevel.Information)
        : base(masker, minimumLevel) { }

    protected override void Write(LogEntry entry)
    {
        var line = FormatEntry(entry);
        // Error and every level ordered above it go to stderr, so this relies on LogLevel values
        // rising with severity.
        if (entry.Level >= LogLevel.Error)
        {
            Console.Error.WriteLine(line);
        }
        else
        {
            Console.Out.WriteLine(line);
        }
    }
}
