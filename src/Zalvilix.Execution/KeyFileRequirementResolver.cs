using Zalvilix.Core;

namespace Zalvilix.Execution;

public sealed class KeyFileRequirementResolver
{
    public bool RequiresKeyFile(JobRequest request)
    {
        // Decrypt needs the key file whenever that security mode is set; encrypt and protect need
        // it only when one is generated.
        return request.CommandType switch
        {
            CommandType.Encrypt or CommandType.Protect => request.Options.SecurityMode == SecurityMode.PasswordAndKeyFile && request.Options.GenerateKeyFile,
            CommandType.Decrypt => request.Options.SecurityMode == SecurityMode.PasswordAndKeyFile,
            _ => false
        };
    }
}
