using System;
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Reports USB devices (not their interfaces) as they are plugged in and removed. A HID
    /// interface that arrives later is reported as its USB device being added again, so that a
    /// device first seen without HID can be completed; a tracked HID interface that goes away is
    /// reported as its USB device being removed.
    /// </summary>
    public class UsbDeviceConnectionTracker : IUsbDeviceConnectionTracker
    {
        private readonly IDeviceWatcherFactory watcherFactory;
        private readonly IDeviceInstanceSearcher instanceSearcher;
        private readonly IDeviceUnplugTrackerService unplugTracker;
        private readonly object sync = new object();
        private IDeviceInterfaceWatcher watcher;

        public UsbDeviceConnectionTracker(IDeviceWatcherFactory watcherFactory,
                                          IDeviceInstanceSearcher instanceSearcher,
                                          IDeviceUnplugTrackerService unplugTracker)
        {
            this.watcherFactory = watcherFactory;
            this.instanceSearcher = instanceSearcher;
            this.unplugTracker = unplugTracker;
        }

        public event EventHandler<UsbInstanceEventArgs> UsbDeviceAdded;

        public event EventHandler<UsbInstanceEventArgs> UsbDeviceRemoved;

        /// <summary>
        /// Starting a started tracker does nothing, so every scanner sharing it may call this.
        /// </summary>
        public void Start()
        {
            lock (sync)
            {
                if (watcher != null)
                {
                    return;
                }

                watcher = watcherFactory.CreateInterfaceWatcher(
                    new DeviceInterfaceWatcherConfiguration(DeviceInterfaceClass.UsbDevice, DeviceInterfaceClass.Hid));
                watcher.DeviceAdded += Watcher_DeviceAdded;
                watcher.DeviceRemoved += Watcher_DeviceRemoved;
            }
        }

        public void TrackDeviceUnplugging(UsbHidDeviceInfo hidDevice)
        {
            unplugTracker.Track(hidDevice);
        }

        public bool IsPresent(UsbDeviceInstanceId usbId)
        {
            try
            {
                return instanceSearcher.Find(usbId).IsSome;
            }
            catch (DeviceNotFoundException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                if (watcher == null)
                {
                    return;
                }

                watcher.DeviceAdded -= Watcher_DeviceAdded;
                watcher.DeviceRemoved -= Watcher_DeviceRemoved;
                watcher.Dispose();
                watcher = null;
            }
        }

        private void Watcher_DeviceAdded(object sender, DeviceEventArgs e)
        {
            // A HID instance leads to the USB device above it.
            e.Device.GetSelfAndAncestors()
             .FirstOrNone(instance => IsUsbDevice(instance.InstanceId))
             .WhenSome(usbInstance => UsbDeviceAdded?.Invoke(
                           this, new UsbInstanceEventArgs((UsbDeviceInstanceId)usbInstance.InstanceId, usbInstance)));
        }

        private void Watcher_DeviceRemoved(object sender, DeviceEventArgs e)
        {
            if (IsUsbDevice(e.Device.InstanceId))
            {
                UsbDeviceRemoved?.Invoke(this, new UsbInstanceEventArgs((UsbDeviceInstanceId)e.Device.InstanceId, e.Device));
            }
            else if (unplugTracker.TryGetUnpluggedDevice(e.Device.InstanceId, out UsbDeviceInstanceId usbId))
            {
                UsbDeviceRemoved?.Invoke(this, new UsbInstanceEventArgs(usbId, e.Device));
            }
        }

        internal static bool IsUsbDevice(DeviceInstanceId instanceId)
        {
            return instanceId is UsbDeviceInstanceId usbId && usbId.Enumerator == DeviceEnumerator.Usb &&
                   !usbId.IsInterfaceId;
        }
    }
}
