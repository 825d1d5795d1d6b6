using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.DeviceAbstractions
{
    /// <summary>
    /// Keeps the devices of one kind that are present, and announces arrivals and removals once
    /// started.
    /// </summary>
    public interface IDeviceHub<TDevice, TId>
        where TDevice : Device<TId>
        where TId : IDeviceId
    {
        event EventHandler<DeviceEventArgs<TDevice>> DeviceAdded;

        event EventHandler<DeviceEventArgs<TDevice>> DeviceRemoved;

        /// <summary>
        /// Completes when the devices present at the start have been found.
        /// </summary>
        Task StartAsync();

        Option<TDevice> Find(TId id);

        DeviceCollection<TDevice, TId> GetAllDevices();
    }
}
