/*
 * Wraps a device interface class GUID and offers two predefined classes, USB device and HID; it
 * overrides no equality, so instances compare by reference.
 */
using System;

namespace CytaDor.DeviceApis.DeviceAbstractions
{
    /// <summary>
    /// A device interface class GUID, as SetupAPI enumerates by.
    /// </summary>
    public class DeviceInterfaceClass
    {
        public static readonly DeviceInterfaceClass UsbDevice =
            new DeviceInterfaceClass(new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED"));

        public static readonly DeviceInterfaceClass Hid =
            new DeviceInterfaceClass(new Guid("4D1E55B2-F16F-11CF-88CB-001111000030"));

        public DeviceInterfaceClass(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public override string ToString() => Id.ToString("B");
    }
}
