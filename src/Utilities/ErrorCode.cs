/*
 * Enumerates the outcomes that operations and firmware update steps report, with zero meaning no
 * error.
 */
namespace Utilities
{
    /// <summary>
    /// Result of one operation or firmware update step. Success is the same value as NoError.
    /// </summary>
    enum ErrorCode
    {
        NoError = 0,
        Success = NoError,
        /// <summary>
        /// Success is an alias of NoError, so numbering continues from 0: InvalidParameter is 1 and
        /// FirmwareUpdateFailed is 21, and inserting a member shifts every later value.
        /// </summary>
        InvalidParameter,
        InvalidNullParameter,
        ExceptionOccured,
        FileCannotCreateFile,
        SmartCardReaderNotFound,
        SmartCardNoReaderSelected,
        SmartCardReaderHasProblem,
        SmartCardInvalidResponseLength,
        SmartCardInvalidResponse,
        SmartCardTimeoutOccured,
        FirmwarePackageCorrupt,
        ReaderModeDFUInvalidResponse,
        ReaderModeDFUReaderNotFound,
        AuthenticateInvalidResponse,
        FirmwareUpdateInvalidResponse,
        FirmwareVerificationInvalidResponse,
        ReaderModeAppInvalidResponse,
        ReaderModeAppReaderNotFound,
        ReaderConfigurationInvalidResponse,
        ReaderConfigVerificationInvalidResponse,
        FirmwareUpdateFailed
    }
}
