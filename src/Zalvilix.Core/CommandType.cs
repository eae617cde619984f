/*
 * Byte-backed codes for a command's operation; None at zero makes default(CommandType) mean no
 * command chosen.
 */
namespace Zalvilix.Core;

public enum CommandType : byte
{
    None = 0,
    Encrypt = 1,
    Decrypt = 2,
    Compress = 3,
    Extract = 4,
    Protect = 5
}
