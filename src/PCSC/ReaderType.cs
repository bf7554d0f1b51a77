namespace PCSC
{
    /// <summary>
    /// PC/SC context scopes for SmartCardHandler.EstablishContext.
    /// </summary>
    static class ReaderType
    {
        public const int ReaderTypeAll = WinSCardDefines.SCARD_SCOPE_SYSTEM;
    }
}
