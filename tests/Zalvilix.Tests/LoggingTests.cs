/*
 * Checks that sensitive property keys and words in messages are masked, both when called directly
 * and in lines written by the file logger.
 */
using Zalvilix.Logging;

namespace Zalvilix.Tests;

public sealed class LoggingTests
{
    [Fact]
    public void SensitiveKeysAndWordsAreMasked()
    {
        var masker = new SensitiveDataMasker();

        // Keys are matched case-insensitively and as part of a longer name, as "db_password" and
        // "AccessToken" show, while "input" keeps its value.
        var properties = masker.MaskProperties(new Dictionary<string, string>
        {
            ["db_password"] = "hunter2",
            ["AccessToken"] = "abc",
            ["input"] = "a.txt"
        });

        Assert.Equal("***", properties["db_password"]);
        Assert.Equal("***", properties["AccessToken"]);
        Assert.Equal("a.txt", properties["input"]);
        // A sensitive word keeps only its lowercase first letter, and a value after "=" or ":"
        // becomes "***". "SECRET kept" shows that the following word stays readable.
        Assert.Equal("p***=***, t***: ***, s*** kept", masker.MaskMessage("Password=hunter2, token: abc, SECRET kept"));
    }

    [Fact]
    public void AnExceptionMessageIsMaskedInTheLogFile()
    {
        var logPath = Path.Combine(Path.GetTempPath(), $"zalvilix-{Guid.NewGuid():N}.log");
        using (var logger = new FileLogger(logPath, new SensitiveDataMasker()))
        {
            // The masker also applies to the exception's message, not only to the log message.
            logger.Error("Open failed.", new InvalidOperationException("Server=db;Password=hunter2"));
        }

        var line = File.ReadAllText(logPath);
        // The temp file is deleted before asserting, so a failing assert still leaves no file
        // behind.
        File.Delete(logPath);
        Assert.EndsWith("InvalidOperationException: Server=db;p***=***", line.TrimEnd());
    }
}
