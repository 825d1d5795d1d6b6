/*
 * A disposable hub that is started asynchronously, raises events as matching devices are added or
 * removed, and lists the current ones.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    public interface IMatchingDeviceHub : IDisposable
    {
        Task StartAsync();

        event EventHandler<MatchingDeviceEventArgs> DeviceAdded;
        event EventHandler<MatchingDeviceEventArgs> DeviceRemoved;

        IReadOnlyList<MatchingDevice> GetDevices();
    }
}
