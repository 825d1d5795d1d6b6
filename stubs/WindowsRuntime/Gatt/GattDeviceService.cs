// Stand-in for Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService (Windows
// Runtime): a service of a simulated Bluetooth LE headset.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public sealed class GattDeviceService : IDisposable
    {
        private readonly IReadOnlyList<GattCharacteristic> characteristics;
        private bool opened;
        private bool disposed;

        internal GattDeviceService(Guid uuid, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Uuid = uuid;
            this.characteristics = characteristics;
        }

        public Guid Uuid { get; }

        /// <summary>
        /// A second open of the same service object reports AlreadyOpened.
        /// </summary>
        public IAsyncOperation<GattOpenStatus> OpenAsync(GattSharingMode sharingMode) =>
            AsyncOperation<GattOpenStatus>.Run(() =>
            {
                // sharingMode is ignored, so every first open succeeds. Windows can refuse one
                // with SharingViolation or AccessDenied.
                ThrowIfDisposed();
                if (opened)
                {
                    return GattOpenStatus.AlreadyOpened;
                }

                opened = true;
                return GattOpenStatus.Success;
            });

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid) =>
            GetCharacteristicsForUuidAsync(characteristicUuid, BluetoothCacheMode.Cached);

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid, BluetoothCacheMode cacheMode) =>
            AsyncOperation<GattCharacteristicsResult>.Run(() =>
            {
                // cacheMode is ignored; the list always comes from the characteristics held in
                // memory.
                ThrowIfDisposed();
                return new GattCharacteristicsResult(
                    GattCommunicationStatus.Success,
                    characteristics.Where(c => c.Uuid == characteristicUuid).ToList());
            });

        /// <summary>
        /// Closes the service and ends the conversations of its characteristics.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            foreach (var characteristic in characteristics)
            {
                characteristic.Close();
            }
        }

        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(GattDeviceService));
            }
        }
    }
}
