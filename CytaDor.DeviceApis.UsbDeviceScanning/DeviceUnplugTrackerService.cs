/*
 * Maps every HID instance found in a tracked device's container to that device's USB instance id,
 * so a removed HID instance can still be traced to its device. Track fills the shared concurrent
 * dictionary and must run while the device is attached. TryGetUnpluggedDevice reads one entry and
 * then drops all entries of that device, so each tracking reports a device at most once.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public class DeviceUnplugTrackerService : IDeviceUnplugTrackerService
    {
        private readonly IDeviceInstanceSearcher instanceSearcher;
        private readonly ConcurrentDictionary<DeviceInstanceId, UsbDeviceInstanceId> hidInstances =
            new ConcurrentDictionary<DeviceInstanceId, UsbDeviceInstanceId>();

        public DeviceUnplugTrackerService(IDeviceInstanceSearcher instanceSearcher)
        {
            this.instanceSearcher = instanceSearcher;
        }

        /// <summary>
        /// Records the HID instances that are in the device's container now; a device that is
        /// already gone records nothing.
        /// </summary>
        public void Track(UsbHidDeviceInfo hidDevice)
        {
            UsbDeviceInstanceId usbInstanceId = hidDevice.DeviceInstanceId;
            try
            {
                instanceSearcher.Find(usbInstanceId).WhenSome(usbInstance =>
                {
                    foreach (DeviceInstance hidInstance in DeviceContainer.For(usbInstance)
                                                                          .FindAll(d => d.InstanceId.Enumerator == DeviceEnumerator.Hid))
                    {
                        // Indexer assignment rather than TryAdd, so tracking the same device again
                        // overwrites its entries instead of failing.
                        hidInstances[hidInstance.InstanceId] = usbInstanceId;
                    }
                });
            }
            catch (Exception)
            {
                // Unplugged while being read: its removal is reported through its USB instance.
            }
        }

        public bool TryGetUnpluggedDevice(DeviceInstanceId removedInstanceId, out UsbDeviceInstanceId usbInstanceId)
        {
            // An untracked instance, or one whose device was already reported, returns false with
            // usbInstanceId left null.
            if (!hidInstances.TryGetValue(removedInstanceId, out usbInstanceId))
            {
                return false;
            }

            UsbDeviceInstanceId unplugged = usbInstanceId;
            // Every sibling HID instance of the same USB device is removed over a snapshot of
            // keys, so the siblings' own removal events later return false instead of reporting
            // the device again.
            foreach (DeviceInstanceId hidInstanceId in hidInstances.Where(pair => pair.Value == unplugged)
                                                                   .Select(pair => pair.Key)
                                                                   .ToArray())
            {
                hidInstances.TryRemove(hidInstanceId, out _);
            }

            return true;
        }
    }
}
