/*
 * Supports a command-line front end: it checks a parsed request, obtains a password from an
 * environment variable, redirected standard input or an interactive prompt, prints a job result,
 * turns that result into a process exit code, and supplies help text. The classes keep no fields
 * and share no state. Each method reads only its arguments, the environment and the console, so
 * none depends on another having run first.
 */
using Zalvilix.Logging;
using Zalvilix.Core;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Zalvilix.Cli;

public sealed class CliExitCodeMapper
{
    /// <summary>
    /// The outcome decides first, and the error code is consulted only for any other outcome. For
    /// example, an outcome outside the three listed with DecryptionFailed maps to 4, and with an
    /// error code not listed maps to 1.
    /// </summary>
    public int Map(JobResult result) => result.Outcome switch
    {
        JobOutcome.Succeeded => 0,
        JobOutcome.PartiallySucceeded => 6,
        JobOutcome.Cancelled => 7,
        _ => result.ErrorCode switch
        {
            ZalvilixErrorCode.InvalidArgument => 2,
            ZalvilixErrorCode.UnsupportedOperation => 3,
            ZalvilixErrorCode.AuthenticationFailed or ZalvilixErrorCode.DecryptionFailed or ZalvilixErrorCode.IntegrityVerificationFailed or ZalvilixErrorCode.PasswordRequired => 4,
            ZalvilixErrorCode.UnsafeEntryPath => 10,
            ZalvilixErrorCode.InputNotFound or ZalvilixErrorCode.OutputConflict or ZalvilixErrorCode.AccessDenied => 9,
            _ => 1
        }
    };
}

public sealed class CliValidationService
{
    public ValidationResult Validate(CliRequest request)
    {
        List<string> errors = [];
        // A help request returns success before any check, even when inputs and output are
        // missing.
        if (request.ShowHelp) return ValidationResult.Success();
        if (request.Inputs.Count == 0) errors.Add("--input is required.");
        if (string.IsNullOrWhiteSpace(request.OutputPath)) errors.Add("--output is required.");
        if (request.CommandType is CommandType.Compress or CommandType.Extract)
        {
            // A Prompt source with no value counts as no password option, so any other source or
            // any supplied value is rejected for these commands.
            if (request.PasswordInputSourceType != PasswordInputSourceType.Prompt || !string.IsNullOrEmpty(request.PasswordSourceValue))
                errors.Add("compress/extract do not accept password options.");
        }
        if (request.CommandType is CommandType.Encrypt or CommandType.Protect)
        {
            // Key-file generation and password-key mode must go together, and SecurityMode values
            // other than these two pass unchecked.
            if (request.SecurityMode == SecurityMode.PasswordAndKeyFile && !request.GenerateKeyFile) errors.Add("--mode password-key requires --generate-key-file.");
            if (request.SecurityMode == SecurityMode.Password && request.GenerateKeyFile) errors.Add("--generate-key-file is only allowed with --mode password-key.");
        }
        // Every failed check is gathered, so the caller can report all problems at once instead of
        // only the first.
        return errors.Count == 0 ? ValidationResult.Success() : ValidationResult.Failure(errors);
    }
}

public sealed class CliPasswordInputResolver
{
    public async Task<string?> ResolveAsync(CliRequest request)
    {
        // Returning null here means these commands never read the environment or stdin and never
        // show a prompt.
        if (request.CommandType is CommandType.Compress or CommandType.Extract) return null;
        // Stdin input is trimmed only of trailing CR and LF, so "secret\r\n" becomes "secret"
        // while leading and inner spaces are kept. Any source type not matched falls through to
        // the prompt.
        return request.PasswordInputSourceType switch
        {
            PasswordInputSourceType.EnvironmentVariable => ResolveFromEnvironment(request.PasswordSourceValue),
            PasswordInputSourceType.StandardInput => (await Console.In.ReadToEndAsync().ConfigureAwait(false)).TrimEnd('\r', '\n'),
            _ => ReadFromPrompt(),
        };
    }

    private static string ResolveFromEnvironment(string? variableName)
    {
        if (string.IsNullOrWhiteSpace(variableName)) throw new CliArgumentException("Environment variable name is required.");
        string? value = Environment.GetEnvironmentVariable(variableName);
        // An empty variable is treated like a missing one, so an empty password cannot come from
        // the environment.
        if (string.IsNullOrEmpty(value)) throw new CliArgumentException($"Environment variable '{variableName}' is empty or missing.");
        return value;
    }

    private static string ReadFromPrompt()
    {
        // Reading keys needs a real console, so redirected input raises an error instead of
        // reading from the redirected stream.
        if (Console.IsInputRedirected) throw new CliArgumentException("Interactive password input is not available when stdin is redirected.");
        // The prompt goes to stderr so that stdout carries only the result output.
        Console.Error.Write("Password: ");
        List<char> chars = [];
        while (true)
        {
            // Intercepting keeps typed characters from being echoed.
            ConsoleKeyInfo key = Console.ReadKey(intercept: true);
            if (key.Key == ConsoleKey.Enter) break;
            // Backspace on an empty buffer is ignored rather than failing.
            if (key.Key == ConsoleKey.Backspace) { if (chars.Count > 0) chars.RemoveAt(chars.Count - 1); continue; }
            chars.Add(key.KeyChar);
        }
        Console.Error.WriteLine();
        return new string(chars.ToArray());
    }
}

public sealed class CliOutputFormatter
{
    public void Write(JobResult result, bool quiet)
    {
        // Quiet mode suppresses all result output, including failures.
        if (quiet) return;
        Console.Out.WriteLine($"Outcome: {result.Outcome}");
        Console.Out.WriteLine($"Succeeded: {result.Summary.SucceededItems}, Failed: {result.Summary.FailedItems}, Skipped: {result.Summary.SkippedItems}");
        foreach (JobItemResult item in result.Items)
            Console.Out.WriteLine($"{item.Outcome}: {item.ItemName}{(string.IsNullOrWhiteSpace(item.Message) ? string.Empty : " -> " + item.Message)}");
    }
}

public sealed class CliHelpProvider
{
    public string GetHelp(string[] args)
    {
        // With no arguments or a leading --help or -h the general text is returned, and otherwise
        // the first argument is the topic.
        if (args.Length == 0 || args[0] is "--help" or "-h")
        {
            return "JALVELIA CLI\nCommands:\n  encrypt\n  decrypt\n  compress\n  extract\n  protect\n\nCommon options:\n  --input <PATH>            Repeatable\n  --output <PATH>\n  --overwrite ask|skip|replace\n  --log-file <PATH>\n  --log-level info|warn|error|debug\n  --quiet\n  --verbose\n  --help";
        }

        // Topics match case-insensitively, so "Encrypt" gives the encrypt usage line.
        return args[0].ToLowerInvariant() switch
        {
            "encrypt" => "jalvelia encrypt --input <PATH> --output <PATH> [--mode password|password-key] [--generate-key-file] [--password-env <ENV>|--password-stdin]",
            "decrypt" => "jalvelia decrypt --input <PATH> --output <PATH> [--key-file <PATH>] [--name-mode restore-original|suffix|suffix-timestamp] [--password-env <ENV>|--password-stdin]",
            "compress" => "jalvelia compress --input <PATH> --output <PATH> [--name-mode suffix|suffix-timestamp]",
            "extract" => "jalvelia extract --input <PATH> --output <PATH> [--name-mode restore-original|suffix|suffix-timestamp]",
            "protect" => "jalvelia protect --input <PATH> --output <PATH> --mode password|password-key [--generate-key-file] [--password-env <ENV>|--password-stdin]",
            _ => "Unknown help topic."
        };
    }
}

/// <summary>
/// Raised by the password resolver when the CLI input cannot supply a password.
/// </summary>
public sealed class CliArgumentException : Exception
{
    public CliArgumentException(string message) : base(message) { }
}
