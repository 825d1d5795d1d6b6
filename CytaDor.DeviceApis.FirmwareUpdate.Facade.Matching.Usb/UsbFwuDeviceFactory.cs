using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb
{
    /// <summary>
    /// Factory for the <see cref="IFwuDevice"/> type of device.
    /// </summary>
    public class UsbFwuDeviceFactory : IUsbFwuDeviceFactory
    {
        private readonly ILogger logger;
        private readonly IDeviceFactory deviceFactory;

        public UsbFwuDeviceFactory(ILogger logger, IDeviceFactory deviceFactory)
        {
            this.logger = logger;
            this.deviceFactory = deviceFactory;
        }

        /// <inheritdoc />
        public async Task<Option<IFwuDevice>> CreateAsync(UsbHidDeviceInfo device)
        {
            // The match decides the path: unknown devices are skipped with a warning, known
            // devices get a normal update device, anything else is treated as a device in
            // recovery.
            var match = deviceFactory.IsKnownDevice(device);
            switch (match)
            {
                case DeviceInfoMatch.None:
                    var deviceNotFoundMessage = $"Could not find firmware update info for {device.DeviceInstanceId}. It is not known.";
                    logger.LogWarning(deviceNotFoundMessage);
                    return Option.None<IFwuDevice>();
                case DeviceInfoMatch.NotRecovery:
                    IFwuDevice fwuDevice = await CreateFwuDeviceAsync(device);
                    // A null here means creation failed or returned nothing; the error is already
                    // logged in CreateFwuDeviceAsync.
                    if (fwuDevice == null)
                    {
                        // Workaround until Discoverer is GUSB aware. We should not create a DFU device which can only do miniC anymore.
                        if (IsMotionOffice(device))
                        {
                            // Only the two Motion Office product ids under the Fenlario vendor id
                            // get this fallback; every other failed device yields no device.
                            fwuDevice = deviceFactory.CreateFenlarioMotionOffice();
                        }
                        else
                        {
                            return Option.None<IFwuDevice>();
                        }
                    }

                    return Option.Some(fwuDevice);
                default:
                    var recoverableDevice = deviceFactory.CreateRecoverableDevice(device);
                    return Option.Some((IFwuDevice)recoverableDevice);
            }
        }


        /// <inheritdoc />
        public Option<IRecoverableDevice> CreateRecoverableDevice(UsbDeviceInfo device)
        {
            var match = deviceFactory.IsKnownDevice(device);
            // Only devices matched as in recovery produce a result; unknown and normal devices
            // both give None.
            if (match != DeviceInfoMatch.InRecovery)
            {
                return Option.None<IRecoverableDevice>();
            }

            var recoverableDevice = deviceFactory.CreateRecoverableDevice(device);
            return Option.Some(recoverableDevice);
        }

        private async Task<IDevice> CreateFwuDeviceAsync(UsbHidDeviceInfo device)
        {
            try
            {
                // Any exception is logged and turned into null, so a failing device does not stop
                // the scan of others.
                return await deviceFactory.CreateFwuDeviceAsync(device);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed creating FWU device.");
                return null;
            }
        }

        /// <summary>
        /// This will be a work around until the GUSB stack has progressed to the point where all devices talk GUSB as the native
        /// protocol: or we have MiniC and GUSB in GUSB mode exposed in the product HID interface like other devices.
        /// </summary>
        private static bool IsMotionOffice(UsbHidDeviceInfo deviceInfo)
        {
            return deviceInfo.VendorId == VendorId.Fenlario && (deviceInfo.ProductId == ProductId.MotionOffice || deviceInfo.ProductId == ProductId.MotionOfficeMs);
        }
    }
}
