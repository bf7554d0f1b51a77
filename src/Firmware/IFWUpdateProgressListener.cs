using Utilities;

namespace Firmware
{
    /// <summary>
    /// Receives the progress of each firmware update step from FirmwareUpdater.
    /// </summary>
    interface IFWUpdateProgressListener
    {
        void OnFirmwareUpdateProgressChanged(FirmwareUpdateStep step, int progress, ErrorCode result);
    }
}
