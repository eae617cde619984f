/*
 * Defines an immutable record that pairs a password source kind with an optional identifier; each
 * static factory fixes the kind and stores its argument as SourceIdentifier.
 */
namespace Zalvilix.Core;

/// <summary>
/// Represents the strategy for obtaining a user-provided secret (password).
/// </summary>
public sealed record PasswordInputSource(PasswordInputSourceType Type, string? SourceIdentifier = null)
{
    /// <summary>
    /// Direct leaves SourceIdentifier null, and Prompt does too when promptId is omitted.
    /// </summary>
    public static PasswordInputSource Direct() => new(PasswordInputSourceType.Direct);

    public static PasswordInputSource Prompt(string? promptId = null) =>
        new(PasswordInputSourceType.Prompt, promptId);

    public static PasswordInputSource EnvironmentVariable(string variableName) =>
        new(PasswordInputSourceType.EnvironmentVariable, variableName);

    public static PasswordInputSource File(string path) =>
        new(PasswordInputSourceType.File, path);
}
