/*
 * Fails with DeviceBusyException when the device at the given address reports itself busy, either
 * through the camera query or the general busy query. It ignores the progress handler and USB
 * arrival and removal events.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks
{
    internal class BusyTask : IFwuTask
    {
        private readonly IDevice device;
        private readonly Address gnpAddress;

        internal BusyTask(IDevice device, Address gnpAddress)
        {
            this.device = device;
            this.gnpAddress = gnpAddress;
        }

        public async Task Execute(TaskProgressHandler _)
        {
            var busy = await device.IsCameraBusyAsync(gnpAddress);
            // The general query is sent only when the camera query reports idle, so one busy
            // answer is enough to fail.
            if (!busy) busy = await device.IsBusyAsync(gnpAddress);
            if (busy)
            {
                throw new DeviceBusyException();
            }
        }

        public Task DeviceAdded(UsbHidDeviceInfo device)
        {
            return Task.CompletedTask;
        }

        public Task DeviceRemoved(UsbHidDeviceInfo device)
        {
            return Task.CompletedTask;
        }
    }
}
