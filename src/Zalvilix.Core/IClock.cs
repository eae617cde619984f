/*
 * Supplies the current UTC time through an interface so callers can substitute another clock.
 */
namespace Zalvilix.Core;

public interface IClock
{
    DateTimeOffset UtcNow { get; }
}
