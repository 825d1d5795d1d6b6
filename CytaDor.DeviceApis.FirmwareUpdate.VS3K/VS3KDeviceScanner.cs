using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
    /// <summary>
    /// Service for scanning and detecting connected VS3K devices.
    /// Handles device enumeration, MAC address parsing, and SN retrieval.
    /// </summary>
    public class VS3KDeviceScanner : IVS3KDeviceScanner
    {
        /// <summary>
        /// Gets the set of known VS3K vendor IDs.
        /// </summary>
        private static readonly HashSet<int> SupportedVendorIds = new()
        {
            FenlarioUsbIds.VendorId
        };

        /// <summary>
        /// Gets the set of known VS3K product IDs.
        /// </summary>
        private static readonly HashSet<int> SupportedProductIds = new()
        {
            FenlarioUsbIds.ReachProductId
        };

        private readonly VS3KFirmwareUpdate _updater;

        /// <summary>
        /// Initializes a new instance of the <see cref="VS3KDeviceScanner"/> class.
        /// </summary>
        /// <param name="updater">Optional VS3K updater instance for MAC/SN retrieval. If null, a new instance is created.</param>
        public VS3KDeviceScanner(VS3KFirmwareUpdate updater = null)
        {
            // The default relies on the tool being resolvable by name from the working directory
            // or PATH.
            _updater = updater ?? new VS3KFirmwareUpdate("VcpSdkCmd.exe");
        }

        /// <summary>
        /// Determines whether the specified USB vendor/product ID combination represents a known VS3K device.
        /// </summary>
        /// <param name="vendorId">USB vendor ID to validate.</param>
        /// <param name="productId">USB product ID to validate.</param>
        /// <returns>True if the vendor/product combination is a known VS3K device; otherwise false.</returns>
        public bool IsKnownDevice(int vendorId, int productId)
        {
            // Each ID is checked against its own set independently, not as a pair, so any
            // supported vendor combined with any supported product counts as known.
            return SupportedVendorIds.Contains(vendorId) && 
                   SupportedProductIds.Contains(productId);
        }

        /// <summary>
        /// Scans for all supported VS3K devices and retrieves their device information.
        /// Only enumerates ports with "hn" prefix and filters for VS3K devices.
        /// </summary>
        /// <param name="vendorId">USB vendor ID to search for (e.g., 0x0B0E for VS3K).</param>
        /// <param name="productIds">Collection of product IDs to search for (e.g., [0x4501]).</param>
        /// <returns>List of VS3K devices with MAC and SN information populated.</returns>
        public async Task<IReadOnlyList<VS3KDevice>> ScanDevicesAsync(int vendorId, IReadOnlyList<int> productIds)
        {
            // An empty list would match no port at all, so it is rejected instead of silently
            // returning nothing.
            if (productIds == null || productIds.Count == 0)
            {
                throw new ArgumentException("At least one product ID must be provided.", nameof(productIds));
            }

            // Get all available ports using the updater
            var allPorts = await _updater.GetPortsAsync().ConfigureAwait(false);
            
            // Build product match patterns from candidate product IDs
            var productPatterns = productIds
                .Distinct()
                .Select(productId => new { ProductId = productId, Pattern = $"vid_{vendorId:x4}&pid_{productId:x4}" })
                .ToList();
            
            // Filter ports: must start with "hn" and match at least one product ID
            var vs3kPorts = allPorts
                .Where(p => p.PortId.StartsWith("hn", StringComparison.OrdinalIgnoreCase))
                .Select(p => new
                {
                    Port = p,
                    ProductMatch = productPatterns.FirstOrDefault(productPattern =>
                        p.Name.IndexOf(productPattern.Pattern, StringComparison.OrdinalIgnoreCase) >= 0)
                })
                .Where(candidate => candidate.ProductMatch != null);
            
            // The LINQ query above is deferred, so the ports are filtered only while this loop
            // enumerates them.
            var devices = new List<VS3KDevice>();
            
            // Process each VS3K port to retrieve MAC and SN information
            foreach (var candidate in vs3kPorts)
            {
                var portId = candidate.Port.PortId;
                // Not null here, because candidates without a match were filtered out.
                var matchedProductId = candidate.ProductMatch!.ProductId;

                // First ensure the port/device is online before issuing follow-up VCP queries.
                var isLinkUp = (await _updater.CheckLinkStatusAsync(portId).ConfigureAwait(false)).IsLinkUp;

                // Ports whose link is down are skipped silently and do not appear in the result.
                if (isLinkUp)
                {
                    var macChainResult = await _updater.GetMacChainAsync(portId).ConfigureAwait(false);

                    // COR node is the last node in the mac chain
                    MacAddress corMac = macChainResult.CenterOfRoom;

                    // FOR node is the first node in the mac chain
                    MacAddress forMac = macChainResult.FrontOfRoom;

                    // The serial number is read from the front-of-room device, not the
                    // center-of-room one.
                    var serialNumber = await _updater.GetSerialNumberAsync(portId, forMac).ConfigureAwait(false);

                    //The system firmware is the Video Core firmware minus the ITE firmware,
                    //plus the version of the ITE firmware (if it lower than the Video Core).
                    var systemFirmware = await _updater.GetSystemFirmwareVersionAsync(portId, forMac, corMac).ConfigureAwait(false);

                    // Any exception from the queries above propagates, which aborts the whole scan
                    // and discards devices already found.
                    devices.Add(new VS3KDevice(vendorId, matchedProductId, portId, corMac, forMac, serialNumber, systemFirmware));
                }
            }
            
            return devices;
        }
    }
}
