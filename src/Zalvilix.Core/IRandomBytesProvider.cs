/*
 * Supplies a byte array of a requested length through an injectable provider.
 */
namespace Zalvilix.Core;

public interface IRandomBytesProvider
{
    byte[] GetBytes(int length);
}
