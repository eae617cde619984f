using Zalvilix.Core;

namespace Zalvilix.Logging;

/// <summary>
/// An immutable log entry.
/// </summary>
public sealed record LogEntry(
    DateTimeOffset Timestamp,
    LogLevel Level,
    string Message,
    Exception? Exception = null,
    IReadOnlyDictionary<string, string>? Properties = null);
