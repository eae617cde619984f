using Zalvilix.Logging;
using Zalvilix.Core;
using System;
using System.Threading.Tasks;

namespace Zalvilix.Cli;

internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        SensitiveDataMasker masker = new();
        // Console logging starts at Warning, keeping routine messages off the console; text passes
        // through the masker first.
        CompositeLogger logger = new(new ConsoleLogger(masker, LogLevel.Warning));
        try
        {
            CliApp app = new(logger, masker);
            return await app.RunAsync(args).ConfigureAwait(false);
        }
        finally
        {
            // Disposing in finally flushes and releases the loggers even when the run throws.
            logger.Dispose();
        }
    }
}
