/*
 * Combines an input-count check with the output-target and password validators into one result,
 * which succeeds only when none of them reports an error.
 */
using System.Collections.Generic;
using Zalvilix.Core;

namespace Zalvilix.Execution;

public sealed class JobRequestValidator
{
    private readonly OutputTargetValidator _outputTargetValidator = new();
    private readonly PasswordInputValidator _passwordInputValidator = new();

    public ValidationResult Validate(JobRequest request)
    {
        var errors = new List<string>();

        if (request.Target.InputPaths.Count == 0)
        {
            errors.Add("At least one input path is required.");
        }

        // Errors are collected rather than short-circuited, so a single failure lists every
        // problem found.
        errors.AddRange(_outputTargetValidator.Validate(request).Errors);
        errors.AddRange(_passwordInputValidator.Validate(request).Errors);

        return errors.Count == 0 ? ValidationResult.Success() : ValidationResult.Failure(errors);
    }
}
