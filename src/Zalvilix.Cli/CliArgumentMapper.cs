/*
 * Converts raw command-line tokens into a CliRequest, then into the JobRequest the core service
 * runs. Map reads the first token as the command and the rest as --name options collected per
 * name, with single-value options taking their last occurrence. Each option value is parsed into
 * an enum or a default, and invalid values raise CliArgumentException. ToJobRequest is called
 * afterwards with the resolved password and derives the output target, item type and processing
 * mode from the request.
 */
using Zalvilix.Core;

namespace Zalvilix.Cli;

public sealed class CliArgumentMapper
{
    public CliRequest Map(string[] args)
    {
        // An empty argument list, or --help or -h anywhere (even after other options or as an
        // option value), returns a help request with a default command before any parsing, so
        // option and command errors are not reported.
        if (args.Length == 0 || args.Contains("--help", StringComparer.OrdinalIgnoreCase) || args.Contains("-h", StringComparer.OrdinalIgnoreCase))
        {
            return new CliRequest(
                default,
                Array.Empty<string>(),
                string.Empty,
                true,
                OverwriteMode.Replace,
                LogLevel.Information,
                null,
                false,
                false,
                NameMode.RestoreOriginal,
                SecurityMode.Password,
                false,
                null,
                PasswordInputSourceType.Prompt,
                null,
                true);
        }

        // The command must be the first token and matches case-insensitively: ENCRYPT maps to
        // Encrypt, while an options-first call such as --input a encrypt fails here.
        var command = args[0].ToLowerInvariant() switch
        {
            "encrypt" => CommandType.Encrypt,
            "decrypt" => CommandType.Decrypt,
            "compress" => CommandType.Compress,
            "extract" => CommandType.Extract,
            "protect" => CommandType.Protect,
            _ => throw new CliArgumentException("Unknown command: " + args[0].ToLowerInvariant())
        };

        var values = ParseOptions(args.Skip(1).ToArray());
        var showHelp = values.ContainsKey("help");
        var inputs = values.TryGetValue("input", out var inputValues) ? (IReadOnlyList<string>)inputValues : Array.Empty<string>();
        var outputValues = values.TryGetValue("output", out var outputs) ? (IReadOnlyList<string>)outputs : Array.Empty<string>();
        // Repeated options keep every value, but single-value ones use the last, so --output a
        // --output b yields b; inputs keep all values in order.
        var output = outputValues.Count == 0 ? string.Empty : outputValues[^1];
        var overwrite = ParseOverwrite(values.TryGetValue("overwrite", out var overwrites) ? overwrites[^1] : "replace");
        // --verbose forces Debug and overrides any --log-level; the default text info maps to
        // Information.
        var logLevel = ParseLogLevel(values.TryGetValue("log-level", out var logLevels) ? logLevels[^1] : "info", values.ContainsKey("verbose"));
        var nameMode = ParseNameMode(command, values.TryGetValue("name-mode", out var nameModes) ? nameModes[^1] : null);
        var securityMode = ParseSecurityMode(values.TryGetValue("mode", out var mode) ? mode[^1] : "password");

        // The output counts as a directory when it is missing or has no extension: out gives a
        // directory, out.zip a file. Flag options count by presence alone, so --quiet false still
        // sets quiet.
        return new CliRequest(
            command,
            inputs,
            output,
            string.IsNullOrWhiteSpace(output) || !Path.HasExtension(output),
            overwrite,
            logLevel,
            values.TryGetValue("log-file", out var logFile) ? logFile[^1] : null,
            values.ContainsKey("quiet"),
            values.ContainsKey("verbose"),
            nameMode,
            securityMode,
            values.ContainsKey("generate-key-file"),
            values.TryGetValue("key-file", out var keyFile) ? keyFile[^1] : null,
            ResolvePasswordSource(values),
            ResolvePasswordSourceValue(values),
            showHelp);
    }

    /// <summary>
    /// Key-file use is marked required only in PasswordAndKeyFile mode, one flag is true when
    /// standard input is not redirected at call time, and the request is stamped with the current
    /// UTC time.
    /// </summary>
    public JobRequest ToJobRequest(CliRequest request, string password)
    {
        var target = new JobTarget(
            request.Inputs,
            new OutputTarget(request.OutputPath, request.OutputIsDirectory),
            DetermineOriginalItemType(request.Inputs));

        var options = new JobOptions(
            request.SecurityMode,
            request.CommandType switch
            {
                CommandType.Encrypt => ProcessingMode.Encrypt,
                CommandType.Decrypt => ProcessingMode.Decrypt,
                CommandType.Compress => ProcessingMode.Compress,
                CommandType.Extract => ProcessingMode.Extract,
                CommandType.Protect => ProcessingMode.Protect,
                _ => ProcessingMode.Encrypt
            },
            request.NameMode,
            request.OverwriteMode,
            new PasswordInputSource(request.PasswordInputSourceType, request.PasswordSourceValue),
            password,
            string.IsNullOrWhiteSpace(request.KeyFilePath) ? null : new FilePath(request.KeyFilePath),
            request.SecurityMode == SecurityMode.PasswordAndKeyFile,
            string.IsNullOrWhiteSpace(request.LogFilePath) ? null : new FilePath(request.LogFilePath),
            request.LogLevel,
            request.Quiet,
            !Console.IsInputRedirected,
            request.PasswordInputSourceType == PasswordInputSourceType.StandardInput,
            request.GenerateKeyFile,
            null);

        return new JobRequest(request.CommandType, target, options, DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Every token must begin with --. A following token becomes its value unless it also starts
    /// with --; otherwise the option gets the value true. For example, --quiet --input a.txt yields
    /// quiet=[true] and input=[a.txt], and a bare a.txt with no option before it throws. Option
    /// names match case-insensitively.
    /// </summary>
    private static Dictionary<string, List<string>> ParseOptions(string[] args)
    {
        var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        for (var index = 0; index < args.Length; index++)
        {
            var token = args[index];
            if (!token.StartsWith("--", StringComparison.Ordinal))
                throw new CliArgumentException("Unexpected argument: " + token);

            var key = token[2..];
            if (!result.TryGetValue(key, out var values))
            {
                values = [];
                result[key] = values;
            }

            if (index + 1 < args.Length && !args[index + 1].StartsWith("--", StringComparison.Ordinal))
            {
                values.Add(args[++index]);
            }
            else
            {
                values.Add("true");
            }
        }

        return result;
    }

    /// <summary>
    /// Environment and stdin sources conflict and throw; with neither given, the password is
    /// prompted for.
    /// </summary>
    private static PasswordInputSourceType ResolvePasswordSource(Dictionary<string, List<string>> values)
    {
        var hasEnv = values.ContainsKey("password-env");
        var hasStdin = values.ContainsKey("password-stdin");
        if (hasEnv && hasStdin)
            throw new CliArgumentException("--password-env and --password-stdin are mutually exclusive.");

        return hasEnv ? PasswordInputSourceType.EnvironmentVariable : hasStdin ? PasswordInputSourceType.StandardInput : PasswordInputSourceType.Prompt;
    }

    /// <summary>
    /// Returns the last --password-env value, the marker stdin for --password-stdin, or null for
    /// prompting; env is checked first, matching ResolvePasswordSource.
    /// </summary>
    private static string? ResolvePasswordSourceValue(Dictionary<string, List<string>> values)
    {
        if (values.TryGetValue("password-env", out var envs))
            return envs[^1];
        return values.ContainsKey("password-stdin") ? "stdin" : null;
    }

    /// <summary>
    /// Only a single input that exists as a directory counts as Directory; several inputs, or a
    /// path that does not exist, count as File.
    /// </summary>
    private static OriginalItemType DetermineOriginalItemType(IReadOnlyList<string> inputs) =>
        inputs.Count == 1 && Directory.Exists(inputs[0]) ? OriginalItemType.Directory : OriginalItemType.File;

    private static OverwriteMode ParseOverwrite(string value) => value.ToLowerInvariant() switch
    {
        "ask" => OverwriteMode.Ask,
        "skip" => OverwriteMode.Skip,
        "replace" => OverwriteMode.Replace,
        _ => throw new CliArgumentException("Invalid overwrite mode: " + value)
    };

    private static LogLevel ParseLogLevel(string value, bool verbose)
    {
        if (verbose)
            return LogLevel.Debug;

        return value.ToLowerInvariant() switch
        {
            "info" => LogLevel.Information,
            "warn" => LogLevel.Warning,
            "error" => LogLevel.Error,
            "debug" => LogLevel.Debug,
            _ => throw new CliArgumentException("Invalid log level: " + value)
        };
    }

    private static SecurityMode ParseSecurityMode(string value) => value.ToLowerInvariant() switch
    {
        "password" => SecurityMode.Password,
        "password-key" => SecurityMode.PasswordAndKeyFile,
        _ => throw new CliArgumentException("Invalid mode: " + value)
    };

    /// <summary>
    /// Without --name-mode, Decrypt and Extract restore original names and the other commands use
    /// SuffixTimestamp.
    /// </summary>
    private static NameMode ParseNameMode(CommandType commandType, string? value) => value?.ToLowerInvariant() switch
    {
        "restore-original" => NameMode.RestoreOriginal,
        "suffix" => NameMode.Suffix,
        "suffix-timestamp" => NameMode.SuffixTimestamp,
        null => commandType is CommandType.Decrypt or CommandType.Extract ? NameMode.RestoreOriginal : NameMode.SuffixTimestamp,
        _ => throw new CliArgumentException("Invalid name mode: " + value)
    };
}
