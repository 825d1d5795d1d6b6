/*
 * Starts the device's update from a file already on it, then waits until the device reappears in
 * normal mode. Execute sends one start packet, then loops: it shows a time-based percentage that
 * rises by one every five seconds, and after that it waits in one-second steps until a limit is
 * reached. DeviceAdded runs on USB arrivals and sets the flag the loop checks, once the product ID
 * and the serial number match. Cancelling the token ends the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;
using CytaDor.DeviceApis.LanvaRen.Extensions;
using CytaDor.DeviceApis.LanvaRen.UsbHid;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks
{
    internal class ProgrammingTask : IFwuTask
    {
        private readonly ILogger logger;
        private readonly CancellationToken token;
        private readonly IGnProtocol gnpDevice;
        private readonly Address gnpAddress;
        private readonly UsbDeviceInformation.ProductId productId;
        private readonly UsbDeviceInformation.SerialNumber serialNumber;

        private TaskProgressHandler progressHandler;
        /// <summary>
        /// Written by DeviceAdded and read by the loop in Execute; once it is true, the next pass
        /// reports 100 and leaves the loop.
        /// </summary>
        private bool deviceHasReturnedToNormalMode;

        private const int GNP_START_UPGRADE = 0x02;

        internal ProgrammingTask(ILogger logger, CancellationToken token, IGnProtocol gnpDevice, Address gnpAddress, UsbDeviceInformation.ProductId productId, UsbDeviceInformation.SerialNumber serialNumber)
        {
            this.logger = logger;
            this.token = token;
            this.gnpDevice = gnpDevice;
            this.gnpAddress = gnpAddress;
            this.productId = productId;
            this.serialNumber = serialNumber;
        }

        public async Task Execute(TaskProgressHandler handler)
        {
            progressHandler = handler;

            var startUpdatePacket = GnpPacket.CreateWritePacket(DFUSubcommand.FIRMWARE_UPDATE_FROM_FILE, gnpAddress, new Raw(new byte[] { GNP_START_UPGRADE }));
            await gnpDevice.SendGnProtocolPacketAndWaitForResponseAsync(startUpdatePacket);

            int percentComplete = 0;
            int count = 0;
            while (!token.IsCancellationRequested)
            {
                if (deviceHasReturnedToNormalMode)
                {
                    logger.LogDebug($"Programming device... 100% complete.");
                    progressHandler?.Invoke(this, 100, "Update complete");
                    break;
                }

                // The percentage is not read from the device: 100 passes of five seconds report 0
                // through 99 over about 500 seconds.
                if (percentComplete < 100)
                {
                    Task.Delay(TimeSpan.FromSeconds(5), token).Wait(token);
                    logger.LogDebug($"Programming device... {percentComplete}% complete.");
                    progressHandler?.Invoke(this, percentComplete, "Programming device...");
                    percentComplete++;
                }
                else
                {
                    // Once the estimate reaches 100, each pass waits one second; the pass with
                    // count at 121 throws TimeoutException, about two minutes later.
                    if (count > 120) throw new TimeoutException();
                    count++;
                    Task.Delay(TimeSpan.FromSeconds(1), token).Wait(token);
                }
            }
        }

        public async Task DeviceAdded(UsbHidDeviceInfo device)
        {
            // Only devices with the normal-mode product ID are opened; the serial-number read
            // below then picks this unit out from other units with the same product ID.
            if (!device.ProductId.Equals(productId)) return;

            using (var hidDevice = new UsbHidDevice(logger, device))
            using (var newGnpDevice = new GnProtocolOverUsbHid(logger, hidDevice))
            {
                var newSerial = await newGnpDevice.ReadSerialNumberAsync(gnpAddress);
                if (!serialNumber.Equals(newSerial)) return;

                logger.LogDebug($"{device.Name} with USB device instance ID {device.DeviceInstanceId} returned to normal mode after update");
                deviceHasReturnedToNormalMode = true;
            }
        }

        public Task DeviceRemoved(UsbHidDeviceInfo device)
        {
            return Task.CompletedTask;
        }
    }
}
