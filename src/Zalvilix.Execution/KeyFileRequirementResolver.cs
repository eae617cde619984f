using Zalvilix.Core;

namespace Zalvilix.Execution;

public sealed class KeyFileRequirementResolver
{
    public bool RequiresKeyFile(JobRequest request)
    {
        // Unlock needs the key file whenever that security mode is set; lock and delete need it
        // only when one is generated.
        return request.CommandType switch
        {
            CommandType.Lock or CommandType.Delete => request.Options.SecurityMode == SecurityMode.PasswordAndKeyFile && request.Options.GenerateKeyFile,
            CommandType.Unlock => request.Options.SecurityMode == SecurityMode.PasswordAndKeyFile,
            _ => false
        };
    }
}
