/*
 * Keeps one PC/SC context and one card handle in static fields and wraps the WinSCard calls that
 * use them, returning their raw result codes. Because the state is shared, only one card
 * connection exists at a time. Callers establish the context, connect, send escape commands on the
 * current handle, disconnect, and release. ListReaders and Connect recover from
 * SCARD_E_SERVICE_STOPPED by re-establishing the context with the remembered scope and trying once
 * more.
 */
using System;

namespace PCSC
{
    static class WinSCardCommandHelper
    {
        private const uint IOCTL_CCID_ESCAPE = 0x3136B0;

        /// <summary>
        /// Kept so that a context lost to a stopped service can be re-created with the same scope.
        /// </summary>
        static int _scope = 0;
        static IntPtr _context = IntPtr.Zero;
        static IntPtr _cardHandle = IntPtr.Zero;
        static int _activeProtocol = 0;

        public static bool ContextEstablished
        {
            // true if established
            get
            {
                return _context != IntPtr.Zero;
            }
        }

        public static bool CardConnected
        {
            // true if connected
            get
            {
                return _cardHandle != IntPtr.Zero;
            }
        }

        //
        // Establish SmartCard context
        //
        public static int EstablishContext(int scope)
        {
            // Release context if already established
            if (_context != IntPtr.Zero)
            {
                // Releasing first means each call replaces the context rather than leaving the
                // previous one open. A SCARD_E_SERVICE_STOPPED result is retried once; any other
                // failure is returned as is.
                ReleaseContext();
            }

            // Establish a new context for the next time round
            _scope = scope;
            int returnCode = WinSCardHelper.SCardEstablishContext(scope, 0, 0, ref _context);
            if( returnCode == WinSCardDefines.SCARD_E_SERVICE_STOPPED)
            {
                returnCode = WinSCardHelper.SCardEstablishContext(scope, 0, 0, ref _context);
            }

            return returnCode;
        }

        //
        // Release SmartCard context
        //
        public static int ReleaseContext()
        {
            int returnCode = WinSCardDefines.SCARD_S_SUCCESS;

            // Release the context if one was established
            if (ContextEstablished)
            {
                // Release the old context
                returnCode = WinSCardHelper.SCardReleaseContext(_context);
                // Cleared even when the release fails, so ContextEstablished reports false
                // afterwards either way.
                _context = IntPtr.Zero;
            }

            return returnCode;
        }

        //
        // Get SmartCard reader list
        //
        public static int ListReaders(byte[] groups, byte[] readers, ref uint readerSize)
        {
            // readerSize is both input and output. SmartCardHandler calls this twice: first with
            // an empty buffer to learn the size, then with a buffer of that size.
            int nRetCode = WinSCardHelper.SCardListReaders(_context, groups, readers, ref readerSize);
            if (nRetCode == WinSCardDefines.SCARD_E_SERVICE_STOPPED)
            {
                // Establish a new context for the next time round
                nRetCode = EstablishContext(_scope);
                // If re-creating the context fails, its code is returned and the list call is not
                // repeated.
                if (nRetCode == WinSCardDefines.SCARD_S_SUCCESS)
                {
                    nRetCode = WinSCardHelper.SCardListReaders(_context, groups, readers, ref readerSize);
                }
            }

            return nRetCode;
        }

        //
        // Connect to the selected reader
        //
        public static int Connect(string readerName, int shareMode, int preferredProtocol)
        {         
            // The handle and active protocol are written straight into the shared fields, which
            // CardConnected and SendEscapeCommand read.
            int nRetCode = WinSCardHelper.SCardConnect(_context,
                                                       readerName,
                                                       shareMode,
                                                       preferredProtocol,
                                                       out _cardHandle,
                                                       out _activeProtocol);
            if (nRetCode == WinSCardDefines.SCARD_E_SERVICE_STOPPED)
            {
                // Establish a new context for the next time round
                nRetCode = EstablishContext(_scope);
                if (nRetCode == WinSCardDefines.SCARD_S_SUCCESS)
                {
                    nRetCode = WinSCardHelper.SCardConnect(_context,
                                                           readerName,
                                                           shareMode,
                                                           preferredProtocol,
                                                           out _cardHandle,
                                                           out _activeProtocol);
                }
            }

            return nRetCode;
        }

        //
        // Disconnect from the selected reader
        //
        public static int Disconnect(int disposition)
        {
            int nRetCode = WinSCardDefines.SCARD_S_SUCCESS;

            if (_cardHandle != IntPtr.Zero)
            {
                // Disconnect from the SmartCard
                nRetCode = WinSCardHelper.SCardDisconnect(_cardHandle, disposition);
                // Cleared even if SCardDisconnect fails, so CardConnected turns false and the next
                // Connect opens a new handle.
                _cardHandle = IntPtr.Zero;
            }

            return nRetCode;
        }

        //
        // Send an escape command
        //
        public static int SendEscapeCommand(byte[] command, byte[] recvBuff, out int bytesReturned)
        {
            // Uses whatever handle is current without checking it; callers in SmartCardHandler
            // test CardConnected first. The whole length of recvBuff is offered for the response.
            return WinSCardHelper.SCardControl(_cardHandle, IOCTL_CCID_ESCAPE,
                                               command, command.Length, recvBuff, recvBuff.Length,
                                               out bytesReturned);
        }
    }
}
