/*
 * Connects the host to the USB device scanner through dependency injection. It builds a service
 * provider with logging and the scanner, and starts the scanner synchronously. It then passes each
 * HID device already attached to the added callback. After that it forwards the scanner's add and
 * remove events to the two callbacks until Dispose.
 */
using System;
using System.IO;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using Microsoft.Extensions.DependencyInjection;

namespace SoftphoneHost
{
    /// <summary>
    /// SEAM to the USB scanner (026 IUsbDeviceScanner, registered as 015 registers it): reports the
    /// headsets attached at start, then every headset attached or removed while the host runs.
    /// </summary>
    internal sealed class UsbHeadsetFeed : IDisposable
    {
        private readonly ServiceProvider services;
        private readonly IUsbDeviceScanner scanner;
        private readonly EventHandler<UsbHidDeviceEventArgs> onAdded;
        private readonly EventHandler<UsbHidDeviceEventArgs> onRemoved;

        private UsbHeadsetFeed(Action<UsbHidDeviceInfo> added, Action<UsbHidDeviceInfo> removed, TextWriter output)
        {
            services = new ServiceCollection()
                .AddLogging()
                .AddUsbDeviceScanner()
                .BuildServiceProvider();
            scanner = services.GetRequiredService<IUsbDeviceScanner>();
            // The handlers are kept in fields so that Dispose can unsubscribe these same delegate
            // instances; a new lambda there would match no subscription.
            onAdded = (sender, e) => added(e.Device);
            onRemoved = (sender, e) => removed(e.Device);

            scanner.StartAsync().GetAwaiter().GetResult();
            output.WriteLine("USB scanner started.");
            foreach (var device in scanner.AttachedHidDevices)
            {
                added(device);
            }

            scanner.UsbHidDeviceAdded += onAdded;
            scanner.UsbHidDeviceRemoved += onRemoved;
        }

        public static UsbHeadsetFeed Start(Action<UsbHidDeviceInfo> added, Action<UsbHidDeviceInfo> removed, TextWriter output)
        {
            return new UsbHeadsetFeed(added, removed, output);
        }

        public void Dispose()
        {
            // Unsubscribing first keeps further callbacks from reaching the host while the scanner
            // stops; the provider is disposed last because it created the scanner.
            scanner.UsbHidDeviceAdded -= onAdded;
            scanner.UsbHidDeviceRemoved -= onRemoved;
            scanner.Stop();
            services.Dispose();
        }
    }
}
