/*
 * Immutable request for one job: command, inputs, output target, options, request time and
 * optional overwrite confirmation.
 */
using Zalvilix.Core;

namespace Zalvilix.Execution;

public sealed record JobPlan(
    CommandType CommandType,
    IReadOnlyList<string> InputPaths,
    OutputTarget OutputTarget,
    JobOptions Options,
    DateTimeOffset RequestedAtUtc,
    IOverwriteConfirmationService? OverwriteConfirmationService = null);
