/*
 * Requires a non-empty password for encrypt, decrypt and protect commands and accepts every other
 * command unchecked.
 */
using Zalvilix.Core;

namespace Zalvilix.Execution;

public sealed class PasswordInputValidator
{
    public ValidationResult Validate(JobRequest request)
    {
        var requiresPassword = request.CommandType is CommandType.Encrypt or CommandType.Decrypt or CommandType.Protect;
        if (!requiresPassword)
        {
            return ValidationResult.Success();
        }

        // A password of only whitespace passes, since only null or empty values are rejected.
        if (!string.IsNullOrEmpty(request.Options.PasswordValue))
        {
            return ValidationResult.Success();
        }

        return ValidationResult.Failure("Password is required for this command.");
    }
}
