/*
 * Builds firmware-update device objects from the records in an IDeviceFwuInfoRepository, looked up
 * by vendor and product id. CreateFwuDeviceAsync tries each record that matches a HID device's
 * normal-mode ids. It opens a FwuDevice for each and, where needed, probes the device over GNP to
 * tell apart records that share ids. It returns the first candidate that passes, or null if none
 * does. The recovery and OTA methods take the first record that matches the DFU-mode ids and
 * return null when there is none.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    public class FwuDeviceFactory : IFwuDeviceFactory
    {
        /// <summary>
        /// Compared with a candidate's FirmwareUpdateModeProductId (0x1060 = 4192) to decide
        /// whether the extra product-type probe is needed.
        /// </summary>
        private const int COPENHAGEN_ADVANCE_DFU_MODE_PID = 0x1060;

        private readonly ILogger<IFwuDeviceFactory> logger;
        private readonly IDeviceFwuInfoRepository deviceInfo;

        public FwuDeviceFactory(ILogger<IFwuDeviceFactory> logger, IDeviceFwuInfoRepository deviceInfo)
        {
            this.logger = logger;
            this.deviceInfo = deviceInfo;
        }

        /// <summary>
        /// Returns true when any record for this vendor/product pair is marked as a dongle. It
        /// returns false when there are no records.
        /// </summary>
        public bool IsDongleDevice(VendorId vendorId, ProductId productId)
        {
            return this.deviceInfo.GetDevices(vendorId, productId).Any(d => d.IsDongle);
        }

        /// <summary>
        /// Goes through the records in repository order, and the first record that matches decides
        /// the result. For each record the normal-mode ids are checked before the DFU ids, so a
        /// record matching both returns ProductModeMatch.
        /// </summary>
        public DeviceInfoMatch IsKnownDevice(VendorId vendorId, ProductId productId)
        {
            foreach (var device in this.deviceInfo)
            {
                if (vendorId == device.VendorId && productId == device.ProductId)
                {
                    return DeviceInfoMatch.ProductModeMatch;
                }

                if (vendorId == device.DfuVendorId && productId == device.DfuProductId)
                {
                    return DeviceInfoMatch.FwUpdateModeMatch;
                }
            }

            return DeviceInfoMatch.NoMatch;
        }

        public async Task<IDevice> CreateFwuDeviceAsync(UsbHidDeviceInfo hidDeviceInfo)
        {
            // Throws before any FwuDevice, and so any HID connection, is created.
            if (!hidDeviceInfo.IsGnProtocolSupported)
            {
                throw new System.InvalidOperationException("GN protocol not supported");
            }

            ProductId productId = hidDeviceInfo.ProductId;
            VendorId vendorId = hidDeviceInfo.VendorId;

            // Each candidate record gets its own FwuDevice with its own protocol handler. Every
            // rejected candidate is disposed before continue, so only the returned device stays
            // open.
            var devices = this.deviceInfo.GetDevices(vendorId, productId);
            foreach (var device in devices)
            {
                var fwuDevice = new FwuDevice(this.logger, hidDeviceInfo, device);
                // When the record names a product type, the device is asked for its type. A
                // different answer rejects this record, and so does any exception during the
                // query.
                if (device.ProductTypeId != ProductTypeId.None)
                {
                    try
                    {
                        if (new ProductTypeId((await fwuDevice.GetDeviceTypeAsync(fwuDevice.PrimaryGnpAddress)).ProductTypeId) != device.ProductTypeId)
                        {
                            // supports discovery of multiple devices with unique product id but common DFU product id
                            fwuDevice.Dispose();
                            continue;
                        }
                    }
                    catch (System.Exception)
                    {
                        // supports non-GNP based DFU mode devices, e.g. MC 10 DFU
                        fwuDevice.Dispose();
                        continue;
                    }
                }

                // For this DFU product id, a device that reports product type 68 is rejected for
                // this record. A failed query also rejects it.
                if (fwuDevice.FirmwareUpdateModeProductId.Value == COPENHAGEN_ADVANCE_DFU_MODE_PID)
                {
                    try
                    {
                        // supports discovery of multiple devices with unique product id but common DFU product id
                        var response = await fwuDevice.GetDeviceTypeAsync(fwuDevice.PrimaryGnpAddress);
                        if (response.ProductTypeId == 68)
                        {
                            fwuDevice.Dispose();
                            continue;
                        }
                    }
                    catch (System.Exception)
                    {
                        fwuDevice.Dispose();
                        continue;
                    }
                }

                // A CSR-protocol record whose normal and DFU ids are the same is rejected when the
                // HID device has a top-level collection with usage page 0xFF99.
                if (fwuDevice.FirmwareUpdateProtocolId == FirmwareUpdateProtocolId.Csr
                    && fwuDevice.NormalModeVendorId == fwuDevice.FirmwareUpdateModeVendorId
                    && fwuDevice.NormalModeProductId == fwuDevice.FirmwareUpdateModeProductId)
                {
                    if (hidDeviceInfo.TopLevelCollections.Any(x => x.MainUsagePage.Id == 0xFF99)) // HID_Vendor_Des_IF_OTA for single connect register
                    {
                        fwuDevice.Dispose();
                        continue;
                    }
                }

                // Match!
                return fwuDevice;
            }

            // No match
            return null;
        }

        /// <summary>
        /// Uses only the first DFU-id match and returns null when there is none.
        /// </summary>
        public IRecoverableDevice CreateRecoverableDevice(VendorId vendorId, ProductId productId)
        {
            var dfuDevice = this.deviceInfo.GetDfuDevices(vendorId, productId).FirstOrDefault();
            if (dfuDevice == null)
            {
                return null;
            }

            return new RecoverableDevice(dfuDevice);
        }

        /// <summary>
        /// The dongle acts as the transport. The returned device sends every request through it to
        /// targetGnpAddress.
        /// </summary>
        public IOtaDevice CreateDongleConnectedOtaDevice(VendorId dfuVendorId, ProductId dfuProductId, 
            Address targetGnpAddress, IDevice dongle)
        {
            Device dfuDevice = this.deviceInfo.GetDfuDevices(dfuVendorId, dfuProductId).FirstOrDefault();
            if (dfuDevice == null)
            {
                return null;
            }

            return new FwuOtaDevice(dfuDevice, targetGnpAddress, dongle);
        }

        /// <summary>
        /// Wraps the raw protocol so that it can serve as the transport. FwuOtaDevice.Dispose only
        /// detaches its event handler and does not dispose this wrapper or gnProtocol.
        /// </summary>
        public IOtaDevice CreateOtaDevice(VendorId dfuVendorId, ProductId dfuProductId, IGnProtocol gnProtocol, Address targetGnpAddress)
        {
            Device dfuDevice = this.deviceInfo.GetDfuDevices(dfuVendorId, dfuProductId).FirstOrDefault();
            if (dfuDevice == null)
            {
                return null;
            }

            var gnpDevice = new GnProtocolDeviceWrapper(gnProtocol, targetGnpAddress);
            return new FwuOtaDevice(dfuDevice, targetGnpAddress, gnpDevice);
        }

        /// <summary>
        /// Returns the shared static instance instead of a new object.
        /// </summary>
        public IRecoverableDevice CreateFenlarioMotionOffice()
        {
            return RecoverableDevice.MotionOffice;
        }
    }
}
