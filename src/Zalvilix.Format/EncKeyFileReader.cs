/*
 * Reads a key file by null-checking the stream and handing all parsing to the key header parser.
 */
namespace Zalvilix.Format;

public sealed class EncKeyFileReader
{
    private readonly EncKeyHeaderParser _parser = new();

    public EncKeyFileModel Read(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        return _parser.Parse(stream);
    }
}
