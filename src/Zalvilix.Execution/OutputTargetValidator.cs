/*
 * Checks that the output path is not blank and that Ask overwrite mode is used only interactively,
 * returning the first failure.
 */
using System.IO;
using Zalvilix.Core;

namespace Zalvilix.Execution;

public sealed class OutputTargetValidator
{
    public ValidationResult Validate(JobRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Target.OutputTarget.Path))
        {
            return ValidationResult.Failure("Output path is required.");
        }

        // This check runs only after the path check passes, so a blank path hides this error.
        if (request.Options.OverwriteMode == OverwriteMode.Ask && request.Options.Interactive == false)
        {
            return ValidationResult.Failure("OverwriteMode.Ask is not available in non-interactive mode.");
        }

        return ValidationResult.Success();
    }
}
