/*
 * Appends each filtered, masked entry as one formatted line to a file, creating the file's
 * directory first.
 */
using Zalvilix.Core;

namespace Zalvilix.Logging;

public sealed class FileLogger : LoggerBase, IDisposable
{
    private readonly StreamWriter _writer;

    public FileLogger(string filePath, SensitiveDataMasker masker, LogLevel minimumLevel = LogLevel.Information)
        : base(masker, minimumLevel)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)) ?? Environment.CurrentDirectory);
        // Append mode keeps existing lines, ReadWrite sharing lets others open the file meanwhile,
        // and AutoFlush writes each line through at once.
        var stream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        _writer = new StreamWriter(stream) { AutoFlush = true };
    }

    protected override void Write(LogEntry entry) => _writer.WriteLine(FormatEntry(entry));

    public void Dispose() => _writer.Dispose();
}
