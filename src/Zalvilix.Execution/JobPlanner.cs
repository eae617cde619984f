/*
 * Turns a job request into a plan. The request is validated first, then its input paths are
 * normalized, resolved to full paths and deduplicated, in that order.
 */
using System;
using Zalvilix.Core;

namespace Zalvilix.Execution;

public sealed class JobPlanner
{
    private readonly ExecutionNormalizer _normalizer = new();
    private readonly TargetResolver _targetResolver = new();
    private readonly DuplicateTargetResolver _duplicateTargetResolver = new();
    private readonly JobRequestValidator _validator = new();

    public ValidationResult Validate(JobRequest request)
    {
        return _validator.Validate(request);
    }

    public JobPlan CreatePlan(JobRequest request)
    {
        var validation = _validator.Validate(request);
        if (!validation.IsValid)
        {
            // An invalid request throws instead of returning a plan, with every validation error
            // joined by semicolons.
            throw new InvalidOperationException(string.Join("; ", validation.Errors));
        }

        var normalized = _normalizer.NormalizePaths(request.Target.InputPaths);
        var resolved = _targetResolver.ResolveFullPaths(normalized);
        // Deduplication runs on the resolved full paths rather than on the raw input.
        var deduplicated = _duplicateTargetResolver.RemoveDuplicates(resolved);

        return new JobPlan(
            request.CommandType,
            deduplicated,
            request.Target.OutputTarget,
            request.Options,
            request.RequestedAtUtc,
            null);
    }
}
