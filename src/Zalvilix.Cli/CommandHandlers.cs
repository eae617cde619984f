/*
 * Each of the five handler classes only reports its fixed command type through a property, and
 * none holds state or other members.
 */
using Zalvilix.Core;

namespace Zalvilix.Cli;

public sealed class EncryptCommandHandler
{
    public CommandType CommandType => CommandType.Encrypt;
}
public sealed class DecryptCommandHandler
{
    public CommandType CommandType => CommandType.Decrypt;
}
public sealed class CompressCommandHandler
{
    public CommandType CommandType => CommandType.Compress;
}
public sealed class ExtractCommandHandler
{
    public CommandType CommandType => CommandType.Extract;
}
public sealed class ProtectCommandHandler
{
    public CommandType CommandType => CommandType.Protect;
}
