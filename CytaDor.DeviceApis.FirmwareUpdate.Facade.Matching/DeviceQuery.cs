/*
 * Fluent builder that collects device search criteria and turns them into a `DeviceIdentifier`.
 * Serial number and instance id are single values. Product ids accumulate across calls.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    using System.Collections.Generic;
    using CytaDor.DeviceApis.DeviceAbstractions;
    using CytaDor.DeviceApis.UsbDeviceInformation;
    using CytaDor.DeviceApis.ModelBase;

    public class DeviceQuery
    {
        private readonly List<ProductId> productIds = new List<ProductId>();

        private readonly List<ProductId> dfuProductIds = new List<ProductId>();

        /// <summary>
        /// Stays at its default until `WithSerialNumber` is called, and is then wrapped by
        /// `Option.From` in `GetIdentifier`.
        /// </summary>
        private SerialNumber serialNumber;

        private DeviceInstanceId instanceId;

        public DeviceQuery WithSerialNumber(SerialNumber serialNumber)
        {
            // A second call replaces the earlier serial rather than adding to it.
            this.serialNumber = serialNumber;
            return this;
        }

        public DeviceQuery WithProductId(ProductId productId)
        {
            this.productIds.Add(productId);
            return this;
        }

        public DeviceQuery WithProductIds(IEnumerable<ProductId> productIds)
        {
            // A null sequence is ignored, leaving the query unchanged.
            if (productIds != null)
            {
                this.productIds.AddRange(productIds);
            }

            return this;
        }

        public DeviceQuery WithDfuProductId(ProductId dfuProductId)
        {
            this.dfuProductIds.Add(dfuProductId);
            return this;
        }

        /// <summary>
        /// The cast selects the `IEnumerable` overload, which would otherwise recurse into this
        /// `params` overload.
        /// </summary>
        public DeviceQuery WithDfuProductIds(params ProductId[] productIds) => this.WithDfuProductIds((IEnumerable<ProductId>)productIds);

        public DeviceQuery WithDfuProductIds(IEnumerable<ProductId> dfuProductIds)
        {
            if (dfuProductIds != null)
            {
                this.dfuProductIds.AddRange(dfuProductIds);
            }

            return this;
        }

        public DeviceQuery WithInstanceId(DeviceInstanceId instanceId)
        {
            this.instanceId = instanceId;
            return this;
        }

        public DeviceIdentifier GetIdentifier()
        {
            // The query's own lists are passed on, so later `With*` calls on this query also
            // change identifiers it already returned.
            return new DeviceIdentifier(Option.From(this.serialNumber), Option.From(this.instanceId), this.productIds, this.dfuProductIds);
        }
    }
}
