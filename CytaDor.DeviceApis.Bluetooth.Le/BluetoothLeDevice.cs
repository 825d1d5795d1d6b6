/*
 * Models a Bluetooth LE device that adds a firmware version to the base device data and looks up
 * GATT services by ID. Subclasses supply the cancellable lookup, and the other two lookups funnel
 * into it without cancellation. The throwing variant turns a miss into a KeyNotFoundException
 * naming the ID. Disposal in this class only records a flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.Bluetooth.Le
{
    public abstract class BluetoothLeDevice : BluetoothDevice<BluetoothLeDeviceId>, IDisposable
    {
        protected BluetoothLeDevice(BluetoothLeDeviceId id, BluetoothAddress address, string name, VendorId vendorId, ProductId productId, FirmwareVersion firmwareVersion)
            : base(id, address, name, vendorId, productId)
        {
            this.FirmwareVersion = firmwareVersion;
        }

        /// <summary>
        /// Gets the version of the firmware on the device.
        /// </summary>
        public FirmwareVersion FirmwareVersion { get; }

        public Task<Option<IGattService>> FindGattServiceAsync(GattServiceId serviceId)
        {
            return this.FindGattServiceAsync(serviceId, CancellationToken.None);
        }

        /// <summary>
        /// Awaits the token-free lookup, then gives SomeOrThrow a factory whose exception message
        /// includes serviceId.
        /// </summary>
        public async Task<IGattService> GetGattServiceAsync(GattServiceId serviceId)
        {
            return (await this.FindGattServiceAsync(serviceId))
                .SomeOrThrow(() => new System.Collections.Generic.KeyNotFoundException(string.Format("A GATT service with ID {0} does not exist on the device.", serviceId)));
        }

        public abstract Task<Option<IGattService>> FindGattServiceAsync(GattServiceId serviceId, CancellationToken cancellationToken);


        private bool disposedValue = false;

        /// <summary>
        /// The flag is set once, so later Dispose calls do nothing more here; overrides can release
        /// their own resources and then call this base.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
