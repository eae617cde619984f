using Zalvilix.Logging;

namespace Zalvilix.Tests;

public sealed class LoggingTests
{
    [Fact]
    public void SensitiveKeysAndWordsAreMasked()
    {
        var masker = new SensitiveDataMasker();

        var properties = masker.MaskProperties(new Dictionary<string, string>
        {
            ["db_password"] = "hunter2",
            ["AccessToken"] = "abc",
            ["input"] = "a.txt"
        });

        Assert.Equal("***", properties["db_password"]);
        Assert.Equal("***", properties["AccessToken"]);
        Assert.Equal("a.txt", properties["input"]);
        Assert.Equal("p***=x, s*** kept", masker.MaskMessage("Password=x, SECRET kept"));
    }
}
