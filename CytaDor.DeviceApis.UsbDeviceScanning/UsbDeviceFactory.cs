/*
 * Turns a device container and its USB instance into a UsbDevice. CreateUsbDevice reads the name
 * and release number from the USB instance's properties, then asks each HID instance in the
 * container for its usage page and interface paths. It wraps HID data only when at least one
 * collection was found. A missing property falls back to a default, while any exception from the
 * searcher or a property read reaches the caller.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.DeviceDiscovery.Win32.DeviceProperties;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning.Devices;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Builds a device from what Windows knows of it, without opening it: the ids, the bus reported
    /// name, the release number (bcdDevice) from the hardware ids, and for each HID instance in the
    /// container its interface path and top-level usage page (the HID_DEVICE_UP hardware id).
    /// </summary>
    public class UsbDeviceFactory : IUsbDeviceFactory
    {
        /// <summary>
        /// For "&amp;REV_0123" major is 1 and minor is 23, both read as decimal, and the third
        /// component is set to 0.
        /// </summary>
        private static readonly Regex RevisionPattern = new Regex(@"&REV_(?<major>[0-9]{2})(?<minor>[0-9]{2})",
                                                                  RegexOptions.IgnoreCase);

        /// <summary>
        /// For "HID_DEVICE_UP:FF00_U:0001" the page is 0xFF00, read as hex, which UsagePage.Get
        /// maps to the GN protocol page.
        /// </summary>
        private static readonly Regex UsagePagePattern = new Regex(@"UP:(?<page>[0-9A-F]{4})_U:",
                                                                   RegexOptions.IgnoreCase);

        /// <summary>
        /// Used only to open a device info set for each HID instance.
        /// </summary>
        private readonly IDeviceInstanceSearcher instanceSearcher;

        public UsbDeviceFactory(IDeviceInstanceSearcher instanceSearcher)
        {
            this.instanceSearcher = instanceSearcher;
        }

        public UsbDevice CreateUsbDevice(DeviceContainer container, UsbDeviceInstanceId usbId, DeviceInstance usbInstance)
        {
            // Prefers the bus reported description and falls back to the display name when that
            // property is absent.
            string name = usbInstance.GetPropertySet()
                                     .GetProperty(PropertyId.Device.BusReportedDeviceDesc)
                                     .Map(property => property.GetStringValue())
                                     .SomeOr(usbInstance.GetDisplayName);
            // The first hardware id that carries a revision wins; with none, the version is
            // FirmwareVersion.Unknown.
            FirmwareVersion firmwareVersion = GetHardwareIds(usbInstance)
                                              .Select(id => RevisionPattern.Match(id))
                                              .Where(match => match.Success)
                                              .Select(match => new FirmwareVersion(
                                                          int.Parse(match.Groups["major"].Value, CultureInfo.InvariantCulture),
                                                          int.Parse(match.Groups["minor"].Value, CultureInfo.InvariantCulture),
                                                          0))
                                              .FirstOrDefault() ?? FirmwareVersion.Unknown;

            var usbDeviceInfo = new UsbDeviceInfo(name, usbId.VendorId, usbId.ProductId, firmwareVersion,
                                                  usbId.SerialNumber, usbId);

            // Every HID instance in the container adds its collections; one whose hardware ids
            // name no usage page adds none.
            UsbHidDeviceInterfaceInfo[] topLevelCollections =
                container.FindAll(instance => instance.InstanceId.Enumerator == DeviceEnumerator.Hid)
                         .SelectMany(GetTopLevelCollections)
                         .ToArray();

            // No collections means no HID view, so a device whose HID instances have not appeared
            // yet counts as plain USB. The HID view repeats the USB fields and adds the
            // collections.
            Option<UsbHidDeviceInfo> hidInfo = topLevelCollections.Length == 0
                ? Option.None<UsbHidDeviceInfo>()
                : Option.Some(new UsbHidDeviceInfo(name, usbId.VendorId, usbId.ProductId, firmwareVersion,
                                                   usbId.SerialNumber, usbId, topLevelCollections));

            return new UsbDevice(container, usbId, usbInstance, usbDeviceInfo, hidInfo);
        }

        private UsbHidDeviceInterfaceInfo[] GetTopLevelCollections(DeviceInstance hidInstance)
        {
            // Each HID instance is one top-level collection, so its hardware ids name one usage
            // page for all of its interface paths.
            Option<UsagePage> usagePage = GetHardwareIds(hidInstance)
                                          .Select(id => UsagePagePattern.Match(id))
                                          .Where(match => match.Success)
                                          .Select(match => UsagePage.Get(int.Parse(match.Groups["page"].Value,
                                                                                   NumberStyles.HexNumber,
                                                                                   CultureInfo.InvariantCulture)))
                                          .FirstOrNone();
            // A HID instance without a usage page in its hardware ids gives an empty array, not
            // collections with an unknown page.
            if (!usagePage.TryGet(out UsagePage mainUsagePage))
            {
                return new UsbHidDeviceInterfaceInfo[0];
            }

            // ToArray runs inside the using so the interface paths are copied into DevicePath
            // values before the info set is disposed.
            using (DeviceInfoSet infoSet = instanceSearcher.GetInfoSetFor(hidInstance.InstanceId))
            {
                return infoSet.GetInterfacesInSet(DeviceInterfaceClass.Hid)
                              .Select(hidInterface => new UsbHidDeviceInterfaceInfo(mainUsagePage,
                                                                                  new DevicePath(hidInterface.DevicePath)))
                              .ToArray();
            }
        }

        /// <summary>
        /// The hardware ids are a string list: UTF-16 strings each ended by a NUL.
        /// </summary>
        private static string[] GetHardwareIds(DeviceInstance instance)
        {
            // A missing property gives an empty array; RemoveEmptyEntries drops the empty pieces
            // after the closing NULs, so "A\0B\0\0" gives ["A", "B"].
            return instance.GetPropertySet()
                           .GetProperty(PropertyId.Device.HardwareIds)
                           .Map(property => property.GetStringValue()
                                                    .Split(new[] {'\0'}, StringSplitOptions.RemoveEmptyEntries))
                           .SomeOr(new string[0]);
        }
    }
}
