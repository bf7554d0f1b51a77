/*
 * Binds the winscard.dll functions for establishing and releasing a context, listing readers,
 * connecting, disconnecting and sending control codes, and turns their int return codes into
 * English messages. Handles travel as IntPtr. The context from SCardEstablishContext feeds
 * SCardListReaders and SCardConnect. The card handle from SCardConnect feeds SCardControl and
 * SCardDisconnect. A card handle is only usable between its connect and disconnect, and the
 * context must outlive it.
 */
using System;
using System.Runtime.InteropServices;

namespace PCSC
{
    /// <summary>
    /// Declarations of the winscard.dll functions that WinSCardCommandHelper calls, and readable
    /// texts for their return codes.
    /// </summary>
    static class WinSCardHelper
    {
        /// <summary>
        /// pvReserved1 and pvReserved2 are reserved by the API and passed as 0; on success
        /// phContext holds the context every other call here needs.
        /// </summary>
        [DllImport("winscard.dll")]
        public static extern int SCardEstablishContext(int dwScope, int pvReserved1, int pvReserved2, ref IntPtr phContext);

        [DllImport("winscard.dll")]
        public static extern int SCardReleaseContext(IntPtr hContext);

        /// <summary>
        /// No CharSet is given, so strings marshal as ANSI and the runtime binds the A-suffixed
        /// export. The reader list therefore comes back as bytes: each name ends with a zero byte
        /// and the list ends with one more. pcchReaders carries the buffer size in and the needed
        /// or written length out.
        /// </summary>
        [DllImport("winscard.dll")]
        public static extern int SCardListReaders(IntPtr hContext, byte[] mszGroups, [Out] byte[] mszReaders, ref uint pcchReaders);

        [DllImport("winscard.dll")]
        public static extern int SCardConnect(IntPtr hContext, string szReader, int dwShareMode, int dwPreferredProtocols,
                                              out IntPtr phCard, out int pdwActiveProtocol);

        [DllImport("winscard.dll")]
        public static extern int SCardDisconnect(IntPtr hCard, int dwDisposition);

        [DllImport("winscard.dll")]
        public static extern int SCardControl(IntPtr hCard, uint dwControlCode, byte[] lpInBuffer, int nInBufferSize,
                                              [Out] byte[] lpOutBuffer, int nOutBufferSize, out int lpBytesReturned);

        public static string GetScardErrorMessage(int returnCode)
        {
            switch (returnCode)
            {
                case WinSCardDefines.SCARD_S_SUCCESS: return "No error was encountered.";
                // ERROR_INVALID_FUNCTION is a Win32 code rather than a PC/SC one; its text here
                // speaks of a rejected escape command.
                case WinSCardDefines.ERROR_INVALID_FUNCTION: return "The reader driver does not accept the escape command.";
                case WinSCardDefines.SCARD_F_INTERNAL_ERROR: return "An internal consistency check failed.";
                case WinSCardDefines.SCARD_E_CANCELLED: return "The action was cancelled.";
                case WinSCardDefines.SCARD_E_INVALID_HANDLE: return "The supplied handle was invalid.";
                case WinSCardDefines.SCARD_E_INVALID_PARAMETER: return "One or more of the supplied parameters could not be properly interpreted.";
                case WinSCardDefines.SCARD_E_NO_MEMORY: return "Not enough memory available to complete this command.";
                case WinSCardDefines.SCARD_E_INSUFFICIENT_BUFFER: return "The data buffer to receive returned data is too small.";
                case WinSCardDefines.SCARD_E_UNKNOWN_READER: return "The specified reader name is not recognized.";
                case WinSCardDefines.SCARD_E_TIMEOUT: return "The user-specified timeout value has expired.";
                case WinSCardDefines.SCARD_E_SHARING_VIOLATION: return "The smart card cannot be accessed because of other connections outstanding.";
                case WinSCardDefines.SCARD_E_NO_SMARTCARD: return "The operation requires a smart card, but no smart card is in the device.";
                case WinSCardDefines.SCARD_E_PROTO_MISMATCH: return "The requested protocols are incompatible with the protocol currently in use.";
                case WinSCardDefines.SCARD_E_NOT_READY: return "The reader or smart card is not ready to accept commands.";
                case WinSCardDefines.SCARD_E_INVALID_VALUE: return "One or more of the supplied parameter values could not be properly interpreted.";
                case WinSCardDefines.SCARD_F_COMM_ERROR: return "An internal communications error has been detected.";
                case WinSCardDefines.SCARD_E_READER_UNAVAILABLE: return "The specified reader is not currently available for use.";
                case WinSCardDefines.SCARD_E_NO_SERVICE: return "The smart card resource manager is not running.";
                case WinSCardDefines.SCARD_E_SERVICE_STOPPED: return "The smart card resource manager has shut down.";
                case WinSCardDefines.SCARD_E_NO_READERS_AVAILABLE: return "Cannot find a smart card reader.";
                // Unknown codes are shown as eight hex digits of their 32-bit pattern, so -1 gives
                // "Unknown PC/SC error 0xFFFFFFFF.".
                default: return string.Format("Unknown PC/SC error 0x{0:X8}.", returnCode);
            }
        }
    }
}
