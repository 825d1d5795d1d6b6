/*
 * Builds over-the-air firmware-update matching devices for Bluetooth Classic devices that the base
 * hub reports. DFU-mode and normal-mode devices go through the same routine. It opens a GN
 * protocol channel through the injected factory and reads the DFU product id at address HS1. The
 * device factory then turns that id and the channel into an OTA device, and the serial number and
 * product id are read from that device. A null OTA device becomes None, so the base hub gets no
 * match for it.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.Bluetooth.Classic;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Gnp;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.Bluetooth.Classic;
using CytaDor.DeviceApis.ModelBase;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Bluetooth
{
    public class BluetoothClassicMatchingDeviceHub :
        DeviceHubMatchingDeviceHub<BluetoothDevice, DeviceId, OtaMatchingDevice>, IBluetoothClassicMatchingDeviceHub
    {
        private readonly IGnProtocolOverBluetoothFactory btClassicGnpFactory;

        public BluetoothClassicMatchingDeviceHub(ILogger logger, IBluetoothDeviceHub bluetoothClassicHub,
            IGnProtocolOverBluetoothFactory btClassicGnpFactory, IDeviceFactory deviceFactory) : base(logger,
            bluetoothClassicHub, deviceFactory)
        {
            this.btClassicGnpFactory = btClassicGnpFactory;
        }

        protected override Task<Option<OtaMatchingDevice>> CreateDfuModeMatchingDeviceAsync(BluetoothDevice device)
        {
            // DFU mode gets no separate handling here, so both overrides build the same kind of
            // matching device.
            return CreateNormalModeMatchingDeviceAsync(device);
        }

        protected override async Task<Option<OtaMatchingDevice>> CreateNormalModeMatchingDeviceAsync(BluetoothDevice classicDevice)
        {
            var fwuDevice = await CreateFwuDeviceAsync(classicDevice);
            if (fwuDevice == null)
            {
                return Option.None<OtaMatchingDevice>();
            }

            // These two reads go to the OTA device rather than the raw channel, so they only run
            // once the factory has accepted the product id.
            var serialNumber = await fwuDevice.GetSerialNumberAsync();
            var productId = await fwuDevice.GetProductIdAsync();

            return Option.Some(new OtaMatchingDevice(serialNumber, productId, fwuDevice, ConnectionType.BluetoothClassic));
        }

        private async Task<IOtaDevice> CreateFwuDeviceAsync(BluetoothDevice device)
        {
            var gnp = await btClassicGnpFactory.CreateAsync(device);

            var productId = await gnp.ReadDfuPidAsync(Address.HS1);

            // The product id read over the channel decides what the device factory builds; a null
            // result is what the caller turns into None.
            return DeviceFactory.CreateOtaDevice(productId, gnp);
        }
    }
}
