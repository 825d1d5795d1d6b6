using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.DeviceAbstractions
{
    /// <summary>
    /// The data every discovered device has: its id within its hub, a display name and the product
    /// id.
    /// </summary>
    public abstract class Device<TId>
        where TId : IDeviceId
    {
        protected Device(TId id, string name, ProductId productId)
        {
            Id = id;
            Name = name;
            ProductId = productId;
        }

        public TId Id { get; }

        public string Name { get; }

        public ProductId ProductId { get; }

        public override string ToString() => $"{Name} ({Id})";
    }
}
