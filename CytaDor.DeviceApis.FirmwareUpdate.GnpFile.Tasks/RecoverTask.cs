/*
 * Recovers a device that is in DFU mode by asking it, over the GN protocol, to leave configuration
 * mode so it boots normally. Execute finds the first attached HID device whose product id matches
 * the DFU product id and wraps it in a GN protocol channel over USB HID. RequestReboot then reads
 * the config-mode permission and sends the end-config-mode write only if permission is granted. If
 * no such device is attached, or permission is refused, Execute returns without calling the
 * progress handler. Device arrival and removal notifications are ignored.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.UsbHid;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.DeviceApis.UsbHidDevices;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks
{
    class RecoverTask : IFwuTask
    {
        readonly ILogger logger;
        readonly CancellationToken token;
        readonly Address gnpAddress;
        readonly ProductId productId;
        readonly ProductId dfuProductId;
        readonly SerialNumber serialNumber;
        readonly IUsbDeviceScanner deviceScanner;

        internal RecoverTask(ILogger logger, CancellationToken token, Address gnpAddress, ProductId productId, ProductId dfuProductId, SerialNumber serialNumber, IUsbDeviceScanner deviceScanner)
        {
            this.logger = logger;
            this.token = token;
            this.gnpAddress = gnpAddress;
            this.productId = productId;
            this.dfuProductId = dfuProductId;
            this.serialNumber = serialNumber;
            this.deviceScanner = deviceScanner;
        }

        public async Task Execute(TaskProgressHandler progressHandler)
        {
            // Takes the first attached device with the DFU product id; a device reporting only the
            // normal product id is not picked up here.
            var devInfo = deviceScanner.AttachedHidDevices.FirstOrDefault(info => info.ProductId == dfuProductId);
            if (devInfo == null)
            {
                logger.LogDebug("No device detected in DFU mode");
                return;
            }

            // Packets sent to the gnpAddress travel through this HID device, and responses come
            // back through it.
            var usbDevice = new UsbHidDevice(logger, devInfo);
            var device = new GnProtocolOverUsbHid(logger, usbDevice);


            // Request reboot
            if (!(await RequestReboot(device)))
                return;

            logger.LogDebug("Booting device from DFU mode");
        }

        /// <summary>
        /// Returns true only after permission is granted and the end-config-mode write has been
        /// answered; for example, a first response byte of 0 returns false and nothing more is
        /// sent.
        /// </summary>
        async Task<bool> RequestReboot (IGnProtocol gnpDevice)
        {
            var getConfigModePacket = GnpPacket.CreateReadPacket(DEVICESubcommand.GET_CONFIG_MODE_PERMISSION, gnpAddress);
            var getConfigModeResult = await (gnpDevice.SendGnProtocolPacketAndWaitForResponseAsync(getConfigModePacket));
            if (getConfigModeResult.Data[0] != 1)
                return false;

            var endConfigModePacket = GnpPacket.CreateWritePacket(DEVICESubcommand.END_CONFIG_MODE, gnpAddress);
            await (gnpDevice.SendGnProtocolPacketAndWaitForResponseAsync(endConfigModePacket));
            return true;
        }

        /// <summary>
        /// Neither notification changes this task's state; both return an already completed task.
        /// </summary>
        public Task DeviceAdded(UsbHidDeviceInfo device)
        {
            return Task.CompletedTask;
        }

        public Task DeviceRemoved(UsbHidDeviceInfo device)
        {
            return Task.CompletedTask;
        }
    }
}
