/*
 * Forwards every logging call to a fixed set of inner loggers in the order they were passed, and
 * disposes those that are disposable. Calls run one after another on the caller's thread, so an
 * exception from one inner logger stops the call before later loggers see it.
 */
using Zalvilix.Core;

namespace Zalvilix.Logging;

public sealed class CompositeLogger : ILogger, IDisposable
{
    private readonly IReadOnlyList<ILogger> _loggers;

    public CompositeLogger(params ILogger[] loggers) => _loggers = loggers;

    public void Log(LogEntry entry)
    {
        foreach (var logger in _loggers)
        {
            logger.Log(entry);
        }
    }

    /// <summary>
    /// The shortcuts forward the raw message rather than one shared entry, so each inner logger
    /// builds its own entry and timestamp.
    /// </summary>
    public void Debug(string message, IReadOnlyDictionary<string, string>? properties = null)
    {
        foreach (var logger in _loggers)
        {
            logger.Debug(message, properties);
        }
    }

    public void Info(string message, IReadOnlyDictionary<string, string>? properties = null)
    {
        foreach (var logger in _loggers)
        {
            logger.Info(message, properties);
        }
    }

    public void Warn(string message, IReadOnlyDictionary<string, string>? properties = null)
    {
        foreach (var logger in _loggers)
        {
            logger.Warn(message, properties);
        }
    }

    public void Error(string message, Exception? exception = null, IReadOnlyDictionary<string, string>? properties = null)
    {
        foreach (var logger in _loggers)
        {
            logger.Error(message, exception, properties);
        }
    }

    public void Dispose()
    {
        foreach (var disposable in _loggers.OfType<IDisposable>())
        {
            disposable.Dispose();
        }
    }
}
