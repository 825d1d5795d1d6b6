/*
 * Builds a DeviceQuery from the command-line identification settings. Product IDs and DFU product
 * IDs are always added, while the serial number and instance ID are added only when they were
 * given. Each call builds a new query, and parse failures throw out of GetDeviceQuery.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CydaZo.Configuration;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using System.Linq;

namespace CydaZo.Matching
{
    internal class CommandLineDeviceQueryProvider : IDeviceQueryProvider
    {
        private readonly DeviceIdentificationSettings settings;

        public CommandLineDeviceQueryProvider(DeviceIdentificationSettings settings)
        {
            this.settings = settings;
        }

        public DeviceQuery GetDeviceQuery()
        {
            var query = new DeviceQuery();
            // ProductIds and DfuProductIds must not be null, or Select throws.
            query.WithProductIds(settings.ProductIds.Select(pid => new ProductId(pid)));
            query.WithDfuProductIds(settings.DfuProductIds.Select(pid => new ProductId(pid)));

            // A null setting means the query is not filtered by that value.
            if (settings.SerialNumber != null)
            {
                query.WithSerialNumber(SerialNumber.Parse(settings.SerialNumber));
            }
            
            if (settings.DeviceInstanceId != null)
            {
                // A blank instance ID throws an ArgumentException from Parse.
                query.WithInstanceId(DeviceInstanceId.Parse(settings.DeviceInstanceId));
            }
            return query;
        }
        
    }
}
