namespace Firmware
{
    /// <summary>
    /// The steps of a firmware update, in the order FirmwareUpdater runs them.
    /// </summary>
    enum FirmwareUpdateStep
    {
        FWUpdateStart,
        FWUpdateInitialise,
        FWUpdateReaderDFUMode,
        FWUpdateAuthenticate,
        FWUpdateUpdatingFirmware,
        FWUpdateVerifyingFirmware,
        FWUpdateReaderAppMode,
        FWUpdateConfigReader,
        FWUpdateCheckConfigReader,
        FWUpdateCompleted
    }
}
