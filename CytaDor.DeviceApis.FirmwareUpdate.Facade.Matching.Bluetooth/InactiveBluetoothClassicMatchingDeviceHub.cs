using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Bluetooth
{
    /// <summary>
    /// Placeholder used when Bluetooth classic matching is not active: it never reports devices and
    /// its events are never raised.
    /// </summary>
    public sealed class InactiveBluetoothClassicMatchingDeviceHub : IBluetoothClassicMatchingDeviceHub
    {
        public IReadOnlyList<MatchingDevice> GetDevices()
        {
            return Array.Empty<MatchingDevice>();
        }

        public event System.EventHandler<MatchingDeviceEventArgs> DeviceAdded;
        public event System.EventHandler<MatchingDeviceEventArgs> DeviceRemoved;
        public void Dispose() { }
        public Task StartAsync() { return Task.CompletedTask; }
    }
}
