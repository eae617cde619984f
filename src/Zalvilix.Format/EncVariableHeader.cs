/*
 * Groups the variable-length fields whose sizes the fixed header records.
 */
using Zalvilix.Core;

namespace Zalvilix.Format;

public sealed record EncVariableHeader(
    byte[] Salt,
    byte[] Nonce,
    string OriginalName,
    string OriginalExtension,
    KeyId? KeyId,
    byte[] HeaderExtensions);
