namespace Zalvilix.Gui.Services;

/// <summary>
/// Asks the user to acknowledge the key file warning before a high-security run; true goes on.
/// </summary>
public interface IKeyFileWarningService
{
    Task<bool> ConfirmAsync(CancellationToken cancellationToken);
}
