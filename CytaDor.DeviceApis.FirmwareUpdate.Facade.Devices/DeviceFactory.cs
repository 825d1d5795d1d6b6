/*
 * Adapts the facade's device-creation and device-classification calls onto an injected
 * IFwuDeviceFactory, which does the real work. Each method forwards its arguments. Where the
 * caller supplies only a product id, it fills in the Fenlario vendor id and the HS1 headset
 * address. Where the caller supplies a USB device description, it unpacks the vendor and product
 * id from it. The class holds no state beyond the wrapped factory.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public class DeviceFactory : IDeviceFactory
    {
        private readonly IFwuDeviceFactory fwuDeviceFactory;

        public DeviceFactory(IFwuDeviceFactory fwuDeviceFactory)
        {
            this.fwuDeviceFactory = fwuDeviceFactory;
        }

        public Task<IDevice> CreateFwuDeviceAsync(UsbHidDeviceInfo deviceInfo)
        {
            return fwuDeviceFactory.CreateFwuDeviceAsync(deviceInfo);
        }

        public IRecoverableDevice CreateFenlarioMotionOffice()
        {
            return fwuDeviceFactory.CreateFenlarioMotionOffice();
        }

        /// <summary>
        /// Builds an OTA device over an existing GN protocol channel, with the headset addressed at
        /// HS1 under the Fenlario vendor id.
        /// </summary>
        public IOtaDevice CreateOtaDevice(ProductId headsetFwuModePid, IGnProtocol gnp)
        {
            return fwuDeviceFactory.CreateOtaDevice(VendorId.Fenlario, headsetFwuModePid, gnp, Address.HS1);
        }

        /// <summary>
        /// Overload for a headset reached through a dongle: the dongle device is passed on in place
        /// of a protocol channel, with the same vendor and HS1 address.
        /// </summary>
        public IOtaDevice CreateOtaDevice(ProductId headsetFwuModePid, IDevice dongle)
        {
            return fwuDeviceFactory.CreateDongleConnectedOtaDevice(VendorId.Fenlario, headsetFwuModePid, Address.HS1, dongle);
        }

        /// <summary>
        /// Only the vendor and product id of the USB description reach the factory; the rest of it
        /// is not used.
        /// </summary>
        public IRecoverableDevice CreateRecoverableDevice(IUsbDevice deviceInfo)
        {
            return fwuDeviceFactory.CreateRecoverableDevice(deviceInfo.VendorId, deviceInfo.ProductId);
        }

        public bool IsDongleDevice(IUsbDevice deviceInfo)
        {
            return fwuDeviceFactory.IsDongleDevice(deviceInfo.VendorId, deviceInfo.ProductId);
        }

        public DeviceInfoMatch IsKnownDevice(IUsbDevice deviceInfo)
        {
            return fwuDeviceFactory.IsKnownDevice(deviceInfo.VendorId, deviceInfo.ProductId);
        }

        /// <summary>
        /// The vendor is fixed to Fenlario; only the product id varies.
        /// </summary>
        public DeviceInfoMatch IsKnownFenlarioDevice(ProductId productId)
        {
            return fwuDeviceFactory.IsKnownDevice(VendorId.Fenlario, productId);
        }
    }
}
