using System;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning.Devices;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Keeps the list of attached USB devices of the configured vendors up to date and raises the
    /// added and removed events. Starting reports every device already attached, then the ones that
    /// come and go; events are raised on the thread that found the change.
    /// </summary>
    public class UsbDeviceScanner : IUsbDeviceScanner
    {
        private static readonly TimeSpan MaxDriverInstallationWait = TimeSpan.FromSeconds(10);

        private readonly DeviceScannerConfiguration configuration;
        private readonly IUsbDeviceConnectionTracker connectionTracker;
        private readonly IUsbDeviceService usbDeviceService;
        private readonly IDeviceValidator deviceValidator;
        private readonly IDriverService driverService;
        private readonly UsbDeviceRegistry registry = new UsbDeviceRegistry();
        private readonly TaskCompletionSource<bool> startup = new TaskCompletionSource<bool>();
        private readonly object sync = new object();
        private bool started;

        public UsbDeviceScanner(DeviceScannerConfiguration configuration,
                                IUsbDeviceConnectionTracker connectionTracker,
                                IUsbDeviceService usbDeviceService,
                                IDeviceValidator deviceValidator,
                                IDriverService driverService)
        {
            this.configuration = configuration;
            this.connectionTracker = connectionTracker;
            this.usbDeviceService = usbDeviceService;
            this.deviceValidator = deviceValidator;
            this.driverService = driverService;
        }

        public event EventHandler<UsbDeviceEventArgs> UsbDeviceAdded;

        public event EventHandler<UsbDeviceEventArgs> UsbDeviceRemoved;

        public event EventHandler<UsbHidDeviceEventArgs> UsbHidDeviceAdded;

        public event EventHandler<UsbHidDeviceEventArgs> UsbHidDeviceRemoved;

        public DeviceCollection<UsbDeviceInfo> AttachedUsbDevices =>
            new DeviceCollection<UsbDeviceInfo>(registry.Where(d => configuration.PublishHidAsUsb || !d.HasHidInterface)
                                                        .Select(d => d.UsbDeviceInfo));

        public DeviceCollection<UsbHidDeviceInfo> AttachedHidDevices => registry.GetHidDevices();

        /// <summary>
        /// Completes when the devices attached at the start have been reported. A second call
        /// returns the same startup.
        /// </summary>
        public Task StartAsync()
        {
            lock (sync)
            {
                if (started)
                {
                    return startup.Task;
                }

                started = true;
                // Subscribed before the first scan, so a device plugged in meanwhile is not lost;
                // the registry drops the second report of a device.
                connectionTracker.UsbDeviceAdded += ConnectionTracker_UsbDeviceAdded;
                connectionTracker.UsbDeviceRemoved += ConnectionTracker_UsbDeviceRemoved;
                connectionTracker.Start();
            }

            Task.Run(() =>
            {
                try
                {
                    foreach (UsbDevice device in usbDeviceService.GetAttachedUsbDevices(configuration.Filter))
                    {
                        Add(device);
                    }

                    startup.TrySetResult(true);
                }
                catch (Exception e)
                {
                    startup.TrySetException(e);
                }
            });

            return startup.Task;
        }

        public Task WaitForStartup() => startup.Task;

        public void Stop()
        {
            lock (sync)
            {
                if (!started)
                {
                    return;
                }

                started = false;
                connectionTracker.UsbDeviceAdded -= ConnectionTracker_UsbDeviceAdded;
                connectionTracker.UsbDeviceRemoved -= ConnectionTracker_UsbDeviceRemoved;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void ConnectionTracker_UsbDeviceAdded(object sender, UsbInstanceEventArgs e)
        {
            if (!configuration.Filter.Matches(e.InstanceId))
            {
                return;
            }

            // Reading the device may wait for a driver installation, so it runs off the tracker's
            // thread.
            Task.Run(() =>
            {
                try
                {
                    usbDeviceService.GetAttachedUsbDevice(e.InstanceId)
                                    .Map(WhenReady)
                                    .WhenSome(Add);
                }
                catch (Exception)
                {
                    // Unplugged again while being read; its removal follows.
                }
            });
        }

        private void ConnectionTracker_UsbDeviceRemoved(object sender, UsbInstanceEventArgs e)
        {
            if (registry.TryRemove(e.InstanceId, out UsbDevice device))
            {
                PublishRemoved(device);
            }
        }

        /// <summary>
        /// A device without its HID interface while drivers are still being installed is read
        /// again once the installation is over.
        /// </summary>
        private UsbDevice WhenReady(UsbDevice device)
        {
            if (deviceValidator.DeviceIsReady(device))
            {
                return device;
            }

            driverService.WaitForDriverInstallationToComplete(MaxDriverInstallationWait);
            return usbDeviceService.GetAttachedUsbDevice(device.InstanceId).SomeOr(device);
        }

        private void Add(UsbDevice device)
        {
            if (registry.TryAdd(device))
            {
                PublishAdded(device);
                return;
            }

            // Known already: only a device that has gained its HID interface is reported again.
            UsbDevice plainDevice = registry.TryUpgradePlainUsbToHid(device);
            if (plainDevice == null)
            {
                return;
            }

            if (!configuration.PublishHidAsUsb)
            {
                UsbDeviceRemoved?.Invoke(this, new UsbDeviceEventArgs(plainDevice.UsbDeviceInfo));
            }

            device.HidInfo.WhenSome(PublishHidAdded);
        }

        private void PublishAdded(UsbDevice device)
        {
            device.HidInfo.WhenSome(PublishHidAdded);

            if (configuration.PublishHidAsUsb || !device.HasHidInterface)
            {
                UsbDeviceAdded?.Invoke(this, new UsbDeviceEventArgs(device.UsbDeviceInfo));
            }
        }

        private void PublishHidAdded(UsbHidDeviceInfo hidDevice)
        {
            connectionTracker.TrackDeviceUnplugging(hidDevice);
            UsbHidDeviceAdded?.Invoke(this, new UsbHidDeviceEventArgs(hidDevice));
        }

        private void PublishRemoved(UsbDevice device)
        {
            if (configuration.PublishHidAsUsb || !device.HasHidInterface)
            {
                UsbDeviceRemoved?.Invoke(this, new UsbDeviceEventArgs(device.UsbDeviceInfo));
            }

            device.HidInfo.WhenSome(hidDevice => UsbHidDeviceRemoved?.Invoke(this, new UsbHidDeviceEventArgs(hidDevice)));
        }
    }
}
