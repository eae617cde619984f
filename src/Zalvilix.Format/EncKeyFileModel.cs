/*
 * Pairs a key file's fixed header with its variable header.
 */
namespace Zalvilix.Format;

public sealed record EncKeyFileModel(
    EncKeyFixedHeader FixedHeader,
    EncKeyVariableHeader VariableHeader);
