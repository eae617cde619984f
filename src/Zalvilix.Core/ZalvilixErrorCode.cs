/*
 * Defines numbered error codes, stored as unsigned 16-bit values, that classify failures ranging
 * from argument and format checks to keys, cryptography, file system and archives.
 */
namespace Zalvilix.Core;

/// <summary>
/// None (0) means no error; the values form a stable numeric code set.
/// </summary>
public enum ZalvilixErrorCode : ushort
{
    None = 0,
    InvalidArgument = 1,
    InvalidFormat = 2,
    UnsupportedVersion = 3,
    InvalidHeader = 4,
    InvalidMagic = 5,
    InvalidKeyId = 6,
    AuthenticationFailed = 7,
    EncryptionFailed = 8,
    DecryptionFailed = 9,
    FileSystemError = 10,
    OperationCancelled = 11,
    InputNotFound = 12,
    OutputConflict = 13,
    PasswordRequired = 14,
    KeyFileRequired = 15,
    MultipleKeyFilesFound = 16,
    UnsupportedOperation = 17,
    ArchiveFailed = 18,
    ValidationFailed = 19,
    AppUnexpectedFailure = 20,
    IntegrityVerificationFailed = 21,
    UnsafeEntryPath = 22,
    /// <summary>
    /// Values run from 0 to 23 with no gaps, far below the ushort maximum of 65535.
    /// </summary>
    AccessDenied = 23
}
