/*
 * Keeps the currently known USB devices in a concurrent dictionary keyed by container id, so each
 * container holds exactly one device. Lookups, presence checks and removal by instance id scan
 * every stored device with ContainsInstance. Removal by instance id first finds the device, then
 * removes it by its container id. A stored plain USB device can be replaced by a HID-capable
 * device for the same container, but never the other way round.
 */
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.UsbDeviceScanning.Devices
{
    internal class UsbDeviceRegistry : IEnumerable<UsbDevice>
    {
        private readonly ConcurrentDictionary<DeviceContainerId, UsbDevice> devices = new();

        public bool TryAdd(UsbDevice device)
        {
            var containerId = device.ContainerId;
            // Returns false and keeps the stored device when the container id is already present;
            // swapping in a HID device goes through TryUpgradePlainUsbToHid.
            return devices.TryAdd(containerId, device);
        }

        /// <summary>
        /// Adds the device when its container is new, or replaces the stored device only if that
        /// one lacks a HID interface and the new one has one. Returns the replaced device, or null
        /// when nothing was replaced.
        /// </summary>
        internal UsbDevice? TryUpgradePlainUsbToHid(UsbDevice newDevice)
        {
            UsbDevice? oldDevice = null;
            devices.AddOrUpdate(newDevice.ContainerId, newDevice, (_, currentDevice) =>
            {
                var canUpgrade = !currentDevice.HasHidInterface && newDevice.HasHidInterface;

                if (canUpgrade)
                {
                    oldDevice = currentDevice;
                }

                return canUpgrade ? newDevice : currentDevice;
            });
            return oldDevice;
        }

        internal bool TryRemove(UsbDeviceInstanceId instanceId, out UsbDevice? device)
        {
            // The dictionary is keyed by container id, so the instance id must first be resolved
            // to its device.
            if (GetDevice(instanceId).TryGet(out var existingDevice))
            {
                return TryRemove(existingDevice!.ContainerId, out device);
            }

            device = null;
            return false;
        }

        internal bool TryRemove(DeviceContainerId containerId, out UsbDevice? device)
        {
            return devices.TryRemove(containerId, out device);
        }

        internal bool IsKnown(UsbDeviceInstanceId instanceId)
        {
            // A linear scan over every stored device; the same applies to GetDevice.
            return devices.Values.Any(d => d.ContainsInstance(instanceId));
        }

        internal Option<UsbDevice> GetDevice(UsbDeviceInstanceId instanceId)
        {
            return devices.Values.FirstOrNone(usb => usb.ContainsInstance(instanceId));
        }

        internal ICollection<UsbDeviceInstanceId> GetKnownInstances()
        {
            // A device that throws DeviceDisconnectedException while listing its ids contributes
            // none, so one unplugged device does not fail the whole listing.
            return devices.Values.SelectMany(i =>
            {
                try
                {
                    return i.GetUsbInstanceIds();
                }
                catch (DeviceDisconnectedException)
                {
                    return Array.Empty<UsbDeviceInstanceId>();
                }
            }).ToArray();
        }

        internal DeviceCollection<UsbHidDeviceInfo> GetHidDevices()
        {
            // WhereSome drops devices that have no HID info.
            return new DeviceCollection<UsbHidDeviceInfo>(devices.Values.Select(d => d.HidInfo).WhereSome());
        }

        internal DeviceCollection<UsbDeviceInfo> GetUsbDevices()
        {
            return new DeviceCollection<UsbDeviceInfo>(devices.Values.Select(d => d.UsbDeviceInfo));
        }

        public IEnumerator<UsbDevice> GetEnumerator()
        {
            // ConcurrentDictionary.Values is a snapshot, so adds or removes during enumeration are
            // not seen.
            return devices.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
