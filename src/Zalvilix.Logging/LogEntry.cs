using Zalvilix.Core;

namespace Zalvilix.Logging;

/// <summary>
/// Une entrée de log immuable.
/// </summary>
public sealed record LogEntry(
    DateTimeOffset Timestamp,
    LogLevel Level,
    string Message,
    Exception? Exception = null,
    IReadOnlyDictionary<string, string>? Properties = null);
