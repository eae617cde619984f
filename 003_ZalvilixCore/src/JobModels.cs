using System;
using System.Collections.Generic;

namespace Zalvilix.Core;

/// <summary>
/// Record equality compares InputPaths by reference, so equal paths in separate lists make unequal
/// targets.
/// </summary>
public sealed record JobTarget(
    IReadOnlyList<string> InputPaths,
    OutputTarget OutputTarget,
    OriginalItemType OriginalItemType);

/// <summary>
/// Defaulted parameters must stay last; Extensions defaults to null rather than an empty
/// dictionary.
/// </summary>
public sealed record JobOptions(
    SecurityMode SecurityMode,
    ProcessingMode ProcessingMode,
    NameMode NameMode,
    OverwriteMode OverwriteMode,
    PasswordInputSource PasswordSource,
    string? PasswordValue,
    FilePath? KeyFilePath,
    bool HighSecurityModeEnabled,
    FilePath? LogFilePath = null,
    LogLevel LogLevel = LogLevel.Information,
    bool Quiet = false,
    bool Interactive = true,
    bool PasswordFromStdin = false,
    bool GenerateKeyFile = false,
    IReadOnlyDictionary<string, string>? Extensions = null);

public sealed record JobRequest(
    CommandType CommandType,
    JobTarget Target,
    JobOptions Options,
    DateTimeOffset RequestedAtUtc);

public sealed record JobItemResult(
    string ItemName,
    JobItemOutcome Outcome,
    ZalvilixErrorCode ErrorCode,
    string? Message = null);
