namespace Zalvilix.Core;

/// <summary>
/// Valid exactly when there are no errors.
/// </summary>
public sealed record ValidationResult(IReadOnlyList<string> Errors)
{
    public bool IsValid => Errors.Count == 0;

    public static ValidationResult Success() => new(Array.Empty<string>());

    public static ValidationResult Failure(string error) => new([error]);

    public static ValidationResult Failure(IEnumerable<string> errors) => new(errors.ToArray());
}
