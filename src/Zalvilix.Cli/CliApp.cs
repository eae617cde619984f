/*
 * Runs one command-line invocation end to end and turns its outcome into a process exit code.
 * Arguments are mapped into a request, which either prints help (exit 0) or is validated (exit 2
 * on errors). A valid request then gets its password resolved, a per-run logger and application
 * service built, and its job dispatched by command type. Argument errors raised anywhere in the
 * try block exit with 2; any other exception is logged through the bootstrap logger, shown masked,
 * and exits with 8.
 */
using Zalvilix.Core;
using Zalvilix.Execution;
using Zalvilix.Logging;

namespace Zalvilix.Cli;

public sealed class CliApp
{
    private readonly SensitiveDataMasker _masker;
    private readonly ILogger _bootstrapLogger;

    public CliApp(ILogger bootstrapLogger, SensitiveDataMasker masker)
    {
        _bootstrapLogger = bootstrapLogger;
        _masker = masker;
    }

    public async Task<int> RunAsync(string[] args)
    {
        try
        {
            var mapper = new CliArgumentMapper();
            var request = mapper.Map(args);

            if (request.ShowHelp)
            {
                var helpProvider = new CliHelpProvider();
                Console.Out.WriteLine(helpProvider.GetHelp(args));
                return 0;
            }

            var validation = new CliValidationService().Validate(request);
            if (!validation.IsValid)
            {
                Console.Error.WriteLine(string.Join(Environment.NewLine, validation.Errors));
                return 2;
            }

            var password = await new CliPasswordInputResolver().ResolveAsync(request).ConfigureAwait(false);
            // Disposed when the try block exits, so the catch handlers cannot use it and log
            // through the bootstrap logger instead.
            using var logger = CreateLogger(request);
            var service = ZalvilixApplicationService.CreateDefault(logger);
            var jobRequest = mapper.ToJobRequest(request, password);
            var result = await DispatchAsync(service, request.CommandType, jobRequest).ConfigureAwait(false);
            new CliOutputFormatter().Write(result, request.Quiet);
            return new CliExitCodeMapper().Map(result);
        }
        catch (CliArgumentException ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 2;
        }
        catch (Exception ex)
        {
            _bootstrapLogger.Error("Unhandled CLI exception.", ex);
            Console.Error.WriteLine(_masker.MaskMessage(ex.Message));
            return 8;
        }
    }

    /// <summary>
    /// An unmatched command type throws CliArgumentException, which RunAsync reports with exit code
    /// 2.
    /// </summary>
    private static Task<JobResult> DispatchAsync(ZalvilixApplicationService service, CommandType commandType, JobRequest request) => commandType switch
    {
        CommandType.Encrypt => service.ExecuteEncryptAsync(request),
        CommandType.Decrypt => service.ExecuteDecryptAsync(request),
        CommandType.Compress => service.ExecuteCompressAsync(request),
        CommandType.Extract => service.ExecuteExtractAsync(request),
        CommandType.Protect => service.ExecuteProtectAsync(request),
        _ => throw new CliArgumentException("Unsupported command.")
    };

    /// <summary>
    /// Quiet suppresses only console output; a file logger is still added when a log path is given,
    /// and with neither the composite holds no loggers.
    /// </summary>
    private CompositeLogger CreateLogger(CliRequest request)
    {
        var loggers = new List<ILogger>();
        if (!request.Quiet)
            loggers.Add(new ConsoleLogger(_masker, request.LogLevel));
        if (!string.IsNullOrWhiteSpace(request.LogFilePath))
            loggers.Add(new FileLogger(request.LogFilePath, _masker, request.LogLevel));

        return new CompositeLogger(loggers.ToArray());
    }
}
