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

/// <summary>
/// Skipped counts items that were skipped, cancelled or never processed.
/// </summary>
public sealed record ExecutionSummary(
    int TotalItems,
    int SucceededItems,
    int FailedItems,
    int SkippedItems,
    TimeSpan Duration);

/// <summary>
/// The paths to run again; Delay and Message are null when nothing needs retrying.
/// </summary>
public sealed record RetryPlan(
    bool CanRetry,
    int RecommendedAttempts,
    TimeSpan? Delay,
    IReadOnlyList<string> FailedPaths,
    IReadOnlyList<string> UnprocessedPaths,
    string? Message);

/// <summary>
/// ErrorCode is None unless the job failed or was cancelled.
/// </summary>
public sealed record JobResult(
    JobOutcome Outcome,
    ExecutionSummary Summary,
    IReadOnlyList<JobItemResult> Items,
    RetryPlan RetryPlan,
    ZalvilixErrorCode ErrorCode);
