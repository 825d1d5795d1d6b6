/*
 * Builds over-the-air firmware-update matching devices for Bluetooth LE devices that the base hub
 * reports. DFU-mode and normal-mode devices share one routine. It opens a GN protocol channel
 * through the LE factory, reads the DFU product id at address HS1, and hands both to the device
 * factory. The serial number and product id are then read from the resulting OTA device. A null
 * OTA device yields None instead of a match.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.Bluetooth.Le;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Gnp;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.Bluetooth.Le.Uwp;
using CytaDor.DeviceApis.ModelBase;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Bluetooth
{
    public class BluetoothLeMatchingDeviceHub :
        DeviceHubMatchingDeviceHub<BluetoothLeDevice, BluetoothLeDeviceId, OtaMatchingDevice>
    {
        private readonly IGnProtocolOverBluetoothLeFactory leGnpFactory;

        public BluetoothLeMatchingDeviceHub(ILogger logger, IBluetoothLeDeviceHub bluetoothLeHub,
            IGnProtocolOverBluetoothLeFactory leGnpFactory, IDeviceFactory deviceFactory) : base(logger, bluetoothLeHub,
            deviceFactory)
        {
            this.leGnpFactory = leGnpFactory;
        }

        protected override Task<Option<OtaMatchingDevice>> CreateDfuModeMatchingDeviceAsync(BluetoothLeDevice device)
        {
            // DFU mode gets no separate handling, so both overrides give the same result for an LE
            // device.
            return CreateNormalModeMatchingDeviceAsync(device);
        }

        protected override async Task<Option<OtaMatchingDevice>> CreateNormalModeMatchingDeviceAsync(BluetoothLeDevice leDevice)
        {
            var fwuDevice = await CreateFwuDeviceAsync(leDevice);

            if (fwuDevice == null)
            {
                return Option.None<OtaMatchingDevice>();
            }

            var serialNumber = await fwuDevice.GetSerialNumberAsync();
            var productId = await fwuDevice.GetProductIdAsync();

            return Option.Some(new OtaMatchingDevice(serialNumber, productId, fwuDevice,
                ConnectionType.BluetoothLe));
        }

        private async Task<IOtaDevice> CreateFwuDeviceAsync(BluetoothLeDevice device)
        {
            var gnp = await leGnpFactory.Create(device);

            var productId = await gnp.ReadDfuPidAsync(Address.HS1);

            // The product id chooses what the device factory builds; a null result is turned into
            // None by CreateNormalModeMatchingDeviceAsync.
            return DeviceFactory.CreateOtaDevice(productId, gnp);
        }
    }
}
