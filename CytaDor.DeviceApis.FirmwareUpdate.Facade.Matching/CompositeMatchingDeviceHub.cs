/*
 * Combines the USB, child, Bluetooth Classic, Bluetooth LE and PanaCast hubs behind one
 * IMatchingDeviceHub. GetDevices concatenates each hub's current list in constructor order.
 * StartAsync subscribes to every hub's add and remove events, then starts all hubs concurrently.
 * Events from the hubs are re-raised with this composite as the sender, so a subscriber attached
 * after a hub has started misses whatever that hub raised before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Bluetooth;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    public class CompositeMatchingDeviceHub : IMatchingDeviceHub
    {
        private readonly IMatchingDeviceHub[] matchingDeviceHubs;
        private bool running;

        public CompositeMatchingDeviceHub(UsbMatchingDeviceHub usbMatchingDeviceHub, ChildMatchingDeviceHub childMatchingDeviceHub, IBluetoothClassicMatchingDeviceHub bluetoothClassicMatchingDeviceHub, BluetoothLeMatchingDeviceHub bluetoothLeMatchingDeviceHub, PanaCastMatchingDeviceHub panaCastMatchingDeviceHub)
        {
            matchingDeviceHubs = new IMatchingDeviceHub[] { usbMatchingDeviceHub, childMatchingDeviceHub, bluetoothClassicMatchingDeviceHub, bluetoothLeMatchingDeviceHub, panaCastMatchingDeviceHub };
        }

        public IReadOnlyList<MatchingDevice> GetDevices()
        {
            // A hub that returns null counts as empty; the ToArray snapshot keeps later changes in
            // a hub from showing up in the returned list.
            return matchingDeviceHubs.SelectMany(hub => hub.GetDevices() ?? Array.Empty<MatchingDevice>()).ToArray();
        }

        public event EventHandler<MatchingDeviceEventArgs> DeviceAdded;
        public event EventHandler<MatchingDeviceEventArgs> DeviceRemoved;

        /// <summary>
        /// Repeat calls after a successful start return immediately. running is set only after
        /// every hub has started; if any hub's start fails, WhenAll rethrows and running stays
        /// false.
        /// </summary>
        public async Task StartAsync()
        {
            if(running)
            {
                return;
            }
            var tasks = new List<Task>();
            foreach(var hub in matchingDeviceHubs)
            {
                hub.DeviceAdded += Hub_DeviceAdded;
                hub.DeviceRemoved += Hub_DeviceRemoved;
                var task = hub.StartAsync();
                tasks.Add(task);
            }
            await Task.WhenAll(tasks);
            running = true;
        }

        private void Hub_DeviceAdded(object sender, MatchingDeviceEventArgs e)
        {
            // The original hub is not passed on; subscribers always see the composite as the
            // sender.
            DeviceAdded?.Invoke(this, e);
        }

        private void Hub_DeviceRemoved(object sender, MatchingDeviceEventArgs e)
        {
            DeviceRemoved?.Invoke(this, e);
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// This only marks the object as disposed; the inner hubs are neither disposed nor
        /// unsubscribed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
