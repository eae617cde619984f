/*
 * Defines the logging contract: Log takes a ready entry, while the four shortcuts each fix a level
 * and only Error carries an exception.
 */
using Zalvilix.Core;

namespace Zalvilix.Logging;

public interface ILogger
{
    void Log(LogEntry entry);

    void Debug(string message, IReadOnlyDictionary<string, string>? properties = null);

    void Info(string message, IReadOnlyDictionary<string, string>? properties = null);

    void Warn(string message, IReadOnlyDictionary<string, string>? properties = null);

    void Error(string message, Exception? exception = null, IReadOnlyDictionary<string, string>? properties = null);
}
