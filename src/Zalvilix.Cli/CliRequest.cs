using Zalvilix.Core;

namespace Zalvilix.Cli;

/// <summary>
/// One parsed command line. PasswordSourceValue is the environment variable's name, or "stdin",
/// never the password itself.
/// </summary>
public sealed record CliRequest(
    CommandType CommandType,
    IReadOnlyList<string> Inputs,
    string OutputPath,
    bool OutputIsDirectory,
    OverwriteMode OverwriteMode,
    LogLevel LogLevel,
    string? LogFilePath,
    bool Quiet,
    bool Verbose,
    NameMode NameMode,
    SecurityMode SecurityMode,
    bool GenerateKeyFile,
    string? KeyFilePath,
    PasswordInputSourceType PasswordInputSourceType,
    string? PasswordSourceValue,
    bool ShowHelp);
