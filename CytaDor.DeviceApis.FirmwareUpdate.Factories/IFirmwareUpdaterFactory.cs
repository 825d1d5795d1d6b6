/*
 * Declares the factory contract for getting an IFirmwareUpdater. It has three overloads for direct
 * updates (plain device, recoverable device, or a DFU-mode callback). It also has two over-the-air
 * variants that report failed checks through FirmwareUpdaterFactory.ReturnCode with a null result.
 */
using CytaDor.DeviceApis.FirmwareUpdate.Factories;
namespace CytaDor.DeviceApis.FirmwareUpdate.Factories
{
    using System;

    public interface IFirmwareUpdaterFactory
    {
        IFirmwareUpdater GetFirmwareUpdater(IDevice targetDevice, string firmwareFilename);

        IFirmwareUpdater GetOverTheAirFirmwareUpdater(
            IDevice usbToWirelessAdapterDevice,
            string firmwareFilename,
            IOtaDevice targetDevice,
            out FirmwareUpdaterFactory.ReturnCode rc);

        IFirmwareUpdater GetUsbOverTheAirFirmwareUpdater(IDevice device, string firmwareFilename, int targetProductId, out FirmwareUpdaterFactory.ReturnCode rc);

        IFirmwareUpdater GetFirmwareUpdater(IRecoverableDevice targetDevice, string firmwareFilename);

        IFirmwareUpdater GetFirmwareUpdater(IDevice targetDevice, string firmwareFilename, Action dfuModeAction);
    }
}
