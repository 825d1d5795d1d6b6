/*
 * Appends a firmware version tag to a device's USB serial number. It waits for the device in
 * normal mode, reads its firmware version into a hex string, switches the device to DFU mode,
 * waits until it appears there, and then writes the string through PsKeyApi. The order matters
 * because the version is read while the device is in normal mode, but the write happens in DFU
 * mode. Once the device handle has been obtained, it is disposed whether or not later steps throw.
 * Failures of the write itself are only logged, so the method can complete without any change
 * having been made.
 */
using System;
using System.Threading.Tasks;
using BluecorePsKeyApi;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FirmwareUpdate;
using Microsoft.Extensions.Logging;

namespace CydaZo.Helpers
{
    public class CsrSerialNumberModifier : ICsrSerialNumberModifier
    {
        /// <summary>
        /// Used by both waits separately, so the whole sequence can spend up to one minute in each
        /// wait.
        /// </summary>
        private static readonly TimeSpan MaxDeviceWaitTime = TimeSpan.FromMinutes(1);

        private readonly ILogger logger;
        private readonly IDeviceAwaiter deviceAwaiter;

        public CsrSerialNumberModifier(ILogger logger, IDeviceAwaiter deviceAwaiter)
        {
            this.logger = logger;
            this.deviceAwaiter = deviceAwaiter;
        }

        public async Task AppendFirmwareVersionToSerialNumber(SerialNumber serialNumber, ProductId dfuPid)
        {
            var targetDevice = await WaitForDeviceInNormalMode(dfuPid, serialNumber);
            try
            {
                var serialNumberAppendix = await CreateSerialNumberAppendixAsync(targetDevice);
                await EnterDfuModeAsync(targetDevice);
                await WaitForDeviceInDfuMode(dfuPid);
                
                var debugRow = $"Appending bytes to serial number {serialNumber}";
                logger.LogDebug(debugRow);
                
                ChangeSerialNumber(serialNumberAppendix);
                
                logger.LogDebug("Serial number update complete");
            }
            finally
            {
                targetDevice?.Dispose();
            }
        }

        private async Task<IDevice> WaitForDeviceInNormalMode(ProductId dfuPid, SerialNumber serialNumber)
        {
            logger.LogDebug("Waiting for device to return to normal mode");
            // A device matches when its DFU product ID equals dfuPid. A null serialNumber accepts
            // any such device; otherwise the serial number read from the device's primary address
            // must be equal.
            return (IDevice) await deviceAwaiter.WaitForDeviceInNormalModeAsync(async dev =>
                dev.FirmwareUpdateModeProductId == dfuPid 
                    && (serialNumber == null || serialNumber == await dev.GetSerialNumberAsync(dev.PrimaryGnpAddress)),
                MaxDeviceWaitTime);
        }

        private static async Task<string> CreateSerialNumberAppendixAsync(IDevice targetDevice)
        {
            var firmwareVersion = await targetDevice.GetFirmwareVersionAsync();
            // Each version part becomes at least two uppercase hex digits; for example, version
            // 1.10.255 gives "010AFF".
            return $"{firmwareVersion.Version.Major:X02}{firmwareVersion.Version.Minor:X02}{firmwareVersion.Version.Build:X02}";
        }

        private async Task EnterDfuModeAsync(IDevice targetDevice)
        {
            logger.LogDebug("Entering DFU mode...");
            await targetDevice.EnterFwUpdateModeAsync();
        }

        private async Task WaitForDeviceInDfuMode(ProductId dfuPid)
        {
            logger.LogDebug("Waiting for device to enter DFU mode.");
            await deviceAwaiter.WaitForDeviceInDfuModeWithProductId(dfuPid, MaxDeviceWaitTime);
        }

        private void ChangeSerialNumber(string serialNumberAppendix)
        {
            try
            {
                var psKeyApi = new PsKeyApi();
                var returnCode = psKeyApi.UpdateSerialNumber(serialNumberAppendix);
                // A return code other than Success produces neither a log entry nor an exception.
                if (returnCode == ReturnCode.Success)
                {
                    logger.LogDebug("USB serial number updated");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller sees the update as
                // finished.
                var message = $"PsKeyApi exception: {ex.Message}";
                logger.LogError(ex, message);
            }
        }
    }
}
