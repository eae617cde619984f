/*
 * Holds the key identifier, label, extension bytes, key material and integrity check.
 */
using Zalvilix.Core;

namespace Zalvilix.Format;

public sealed record EncKeyVariableHeader(
    KeyId KeyId,
    string KeyLabel,
    byte[] HeaderExtensions,
    byte[] KeyMaterial,
    byte[] IntegrityCheck);
