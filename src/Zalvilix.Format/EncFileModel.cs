/*
 * Groups the fixed and variable headers with the ciphertext and authentication-tag bytes.
 */
namespace Zalvilix.Format;

public sealed record EncFileModel(
    EncFixedHeader FixedHeader,
    EncVariableHeader VariableHeader,
    byte[] Ciphertext,
    byte[] AuthTag);
