/*
 * Keeps masked entries that pass the level filter in a concurrent queue, so several threads may
 * write while Entries copies a snapshot in arrival order.
 */
using System.Collections.Concurrent;
using Zalvilix.Core;

namespace Zalvilix.Logging;

public sealed class UiBufferLogger : LoggerBase
{
    private readonly ConcurrentQueue<LogEntry> _entries = new();

    public UiBufferLogger(SensitiveDataMasker masker, LogLevel minimumLevel = LogLevel.Information)
        : base(masker, minimumLevel)
    {
    }

    public IReadOnlyList<LogEntry> Entries => _entries.ToArray();

    protected override void Write(LogEntry entry) => _entries.Enqueue(entry);
}
