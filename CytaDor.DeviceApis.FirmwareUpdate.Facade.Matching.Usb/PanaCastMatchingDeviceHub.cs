/*
 * Discovers PanaCast cameras by listing attached USB devices with the WelbeRel vendor id. Each one
 * is wrapped in a PanaCastMatchingDevice that shares the injected API factory and is announced
 * through DeviceAdded. The device array is filled only by StartAsync, so GetDevices returns null
 * before the first scan and the latest snapshot afterwards.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.PanaCast;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb
{
    /// <summary>
    /// <see cref="IMatchingDeviceHub"/> for <see cref="PanaCastMatchingDevice"/>s;
    /// discovers PanaCast devices when <see cref="StartAsync"/> is invoked.
    /// </summary>
    public class PanaCastMatchingDeviceHub : IMatchingDeviceHub, IDisposable
    {
        private readonly IUsbDeviceInfoService deviceInfoService;
        private readonly IPanaCastApiFactory panaCastApiFactory;
        private bool disposedValue;
        /// <summary>
        /// Replaced wholesale on each scan and never changed in place, so a list already obtained
        /// from GetDevices keeps its contents after a rescan.
        /// </summary>
        private PanaCastMatchingDevice[] panaCastDevices;

        public PanaCastMatchingDeviceHub(
            IUsbDeviceInfoService deviceInfoService,
            IPanaCastApiFactory panaCastApiFactory)
        {
            this.deviceInfoService = deviceInfoService;
            this.panaCastApiFactory = panaCastApiFactory;
        }

        /// <inheritdoc/>
        public IReadOnlyList<MatchingDevice> GetDevices() => panaCastDevices;

        /// <inheritdoc/>
        public event EventHandler<MatchingDeviceEventArgs> DeviceAdded;

#pragma warning disable CS0067 // PanaCasts cannot be removed, at least we are unable to find good means of detecting this at the moment.
        /// <inheritdoc/>
        public event EventHandler<MatchingDeviceEventArgs> DeviceRemoved;
#pragma warning restore CS0067 // PanaCasts cannot be removed, at least we are unable to find good means of detecting this at the moment.

        /// <summary>
        /// Only records that disposal happened; the hub holds nothing to release, and StartAsync
        /// does not check the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Scans once for devices of the WelbeRel vendor id; calling again replaces the list and
        /// raises DeviceAdded again for every device found, including ones already reported.
        /// </summary>
        public Task StartAsync()
        {
            var panacasts = deviceInfoService.GetAttachedUsbDevices(new[] { VendorId.WelbeRel });
            // ToArray builds the wrappers once here, so each scan hands out the same instances
            // through both the events and GetDevices.
            panaCastDevices = panacasts.Select(device => new PanaCastMatchingDevice(device, panaCastApiFactory)).ToArray();
            foreach (var device in panaCastDevices)
            {
                // Handlers run synchronously on the calling thread; subscribers attached after
                // StartAsync see nothing and must read GetDevices instead.
                DeviceAdded?.Invoke(this, new MatchingDeviceEventArgs(device));
            }

            // The scan runs synchronously, so the task is already complete when it is returned.
            return Task.CompletedTask;
        }
    }
}
