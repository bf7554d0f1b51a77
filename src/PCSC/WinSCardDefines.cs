/*
 * Gives names to the PC/SC scope, share mode, protocol, disposition and return-code values used
 * with the winscard.dll imports. They are kept as int so they compare directly with the int those
 * imports return and can serve as switch cases in GetScardErrorMessage.
 */
namespace PCSC
{
    /// <summary>
    /// PC/SC constants with their Windows values.
    /// </summary>
    static class WinSCardDefines
    {
        // Context scope
        public const int SCARD_SCOPE_SYSTEM = 2;

        // Share mode
        public const int SCARD_SHARE_DIRECT = 3;

        // Protocols
        public const int SCARD_PROTOCOL_UNDEFINED = 0x0000;
        /// <summary>
        /// The protocol values are single bits, so T0 and T1 can be combined with | to accept
        /// either protocol.
        /// </summary>
        public const int SCARD_PROTOCOL_T0 = 0x0001;
        public const int SCARD_PROTOCOL_T1 = 0x0002;

        // Disposition
        public const int SCARD_UNPOWER_CARD = 2;

        // Return codes
        public const int SCARD_S_SUCCESS = 0;
        public const int ERROR_INVALID_FUNCTION = 1;
        /// <summary>
        /// Values with the top bit set exceed int.MaxValue, so unchecked turns the 32-bit pattern
        /// into the negative int the imports actually return; for example 0x80100001 becomes
        /// -2146435071.
        /// </summary>
        public const int SCARD_F_INTERNAL_ERROR = unchecked((int)0x80100001);
        public const int SCARD_E_CANCELLED = unchecked((int)0x80100002);
        public const int SCARD_E_INVALID_HANDLE = unchecked((int)0x80100003);
        public const int SCARD_E_INVALID_PARAMETER = unchecked((int)0x80100004);
        public const int SCARD_E_NO_MEMORY = unchecked((int)0x80100006);
        public const int SCARD_E_INSUFFICIENT_BUFFER = unchecked((int)0x80100008);
        public const int SCARD_E_UNKNOWN_READER = unchecked((int)0x80100009);
        public const int SCARD_E_TIMEOUT = unchecked((int)0x8010000A);
        public const int SCARD_E_SHARING_VIOLATION = unchecked((int)0x8010000B);
        public const int SCARD_E_NO_SMARTCARD = unchecked((int)0x8010000C);
        public const int SCARD_E_PROTO_MISMATCH = unchecked((int)0x8010000F);
        public const int SCARD_E_NOT_READY = unchecked((int)0x80100010);
        public const int SCARD_E_INVALID_VALUE = unchecked((int)0x80100011);
        public const int SCARD_F_COMM_ERROR = unchecked((int)0x80100013);
        public const int SCARD_E_READER_UNAVAILABLE = unchecked((int)0x80100017);
        public const int SCARD_E_NO_SERVICE = unchecked((int)0x8010001D);
        public const int SCARD_E_SERVICE_STOPPED = unchecked((int)0x8010001E);
        public const int SCARD_E_NO_READERS_AVAILABLE = unchecked((int)0x8010002E);
    }
}
