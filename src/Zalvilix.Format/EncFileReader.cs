/*
 * Reads an encrypted file in three steps. The header parser consumes the fixed and variable
 * headers. The payload and auth tag are then read using the byte counts in the fixed header, and
 * all four parts are bundled into one model.
 */
using Zalvilix.Core;

namespace Zalvilix.Format;

public sealed class EncFileReader
{
    private readonly EncHeaderParser _headerParser = new();

    public EncFileModel Read(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        var (fixedHeader, variableHeader) = _headerParser.Parse(stream);
        // The checked cast throws OverflowException when PayloadLength exceeds int.MaxValue,
        // rather than wrapping to a negative buffer size.
        var ciphertext = ReadExactly(stream, checked((int)fixedHeader.PayloadLength));
        var authTag = ReadExactly(stream, fixedHeader.AuthTagLength);

        return new EncFileModel(fixedHeader, variableHeader, ciphertext, authTag);
    }

    internal static byte[] ReadExactly(Stream stream, int length)
    {
        var buffer = new byte[length];
        var totalRead = 0;

        // Stream.Read may return fewer bytes than asked, so this loops until the buffer is full. A
        // length of zero returns an empty array without reading.
        while (totalRead < length)
        {
            var read = stream.Read(buffer, totalRead, length - totalRead);
            if (read == 0)
            {
                throw new EndOfStreamException("Unexpected end of stream.");
            }

            totalRead += read;
        }

        return buffer;
    }
}
