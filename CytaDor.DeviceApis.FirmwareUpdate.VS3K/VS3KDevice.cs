using System;
using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
    /// <summary>
    /// Represents a VS3K device with its connection information.
    /// </summary>
    public sealed class VS3KDevice
    {
        /// <summary>
        /// USB Vendor ID (VID).
        /// </summary>
        public int VendorId { get; }

        /// <summary>
        /// USB Product ID (PID).
        /// </summary>
        public int ProductId { get; }

        /// <summary>
        /// Virtual COM Port identifier (e.g., "com3", "com7").
        /// </summary>
        public string PortId { get; }

        /// <summary>
        /// Center of Room device MAC address.
        /// </summary>
        public MacAddress CorMac { get; }

        /// <summary>
        /// Front of Room device MAC address.
        /// </summary>
        public MacAddress ForMac { get; }

        /// <summary>
        /// Not validated, unlike the port ID and firmware version.
        /// </summary>
        public SerialNumber SerialNumber { get; }

        /// <summary>
        /// Must be non-blank. Produced by GetSystemFirmwareVersionAsync in the form
        /// "major.minor.patch.N".
        /// </summary>
        public string SystemFirmwareVersion { get; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="VS3KDevice"/> class.
        /// </summary>
        /// <param name="vendorId">USB Vendor ID (VID).</param>
        /// <param name="productId">USB Product ID (PID).</param>
        /// <param name="portId">Virtual COM Port identifier (e.g., "com3", "com7").</param>
        /// <param name="corMac">Center of Room device MAC address.</param>
        /// <param name="forMac">Front of Room device MAC address.</param>
        public VS3KDevice(int vendorId, int productId, string portId, MacAddress corMac, MacAddress forMac, SerialNumber serialNumber, string systemFirmwareVersion)
        {
            // The MAC addresses are value types and are not checked, so default (unparsed)
            // addresses are accepted.
            if (vendorId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(vendorId), "Vendor ID must be greater than zero");
            }

            if (productId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(productId), "Product ID must be greater than zero");
            }

            if (string.IsNullOrWhiteSpace(portId))
            {
                throw new ArgumentException("Port ID cannot be null or whitespace", nameof(portId));
            }

            if (string.IsNullOrWhiteSpace(systemFirmwareVersion))
            {
                throw new ArgumentException("System firmware version cannot be null or whitespace",
                    nameof(systemFirmwareVersion));
            }


            VendorId = vendorId;
            ProductId = productId;
            PortId = portId;
            CorMac = corMac;
            ForMac = forMac;
            SerialNumber = serialNumber;
            SystemFirmwareVersion = systemFirmwareVersion;
        }
    }
}
