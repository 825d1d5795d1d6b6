using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace CytaDor.Tests.Engines
{
    /// <summary>
    /// What the tests of the engines that hand work to a vendor library (CSR DFU, Sitel, MxUvc)
    /// share: the simulator's "Fenlario Test Headset" opened as a firmware update device, the USB
    /// service over the simulated bus, and the end of an update as its progress reports it.
    /// </summary>
    internal static class CsrSitelMxUvcTestSupport
    {
        public const string Serial = "70BF92C1A2B3";
        public const string OriginalVersion = "1.8.1";
        public static readonly ProductId NormalPid = new ProductId(0x24A0);
        public static readonly ProductId DfuPid = new ProductId(0x24A1);

        public static ServiceProvider CreateServices() =>
            new ServiceCollection().AddLogging().AddUsbDeviceScanner().BuildServiceProvider();

        public static IUsbService CreateUsbService(ServiceProvider services) =>
            new UsbService(services.GetRequiredService<IUsbDeviceService>(), services.GetRequiredService<IDriverService>());

        /// <summary>
        /// The test headset as the device catalogue would describe it for this update protocol.
        /// </summary>
        public static async Task<FwuDevice> OpenTestHeadsetAsync(ServiceProvider services, UpdateProtocol protocol)
        {
            var scanner = services.GetRequiredService<IUsbDeviceScanner>();
            await scanner.StartAsync();
            var info = scanner.AttachedHidDevices.Single(device => device.SerialNumber.Value == Serial);
            var entry = new Device("Fenlario Test Headset", VendorId.Fenlario, NormalPid, VendorId.Fenlario, DfuPid,
                ProductTypeId.None, 1, protocol, Array.Empty<UpdateProtocol>(), UpdateModeCommandType.None);
            return new FwuDevice(NullLogger.Instance, info, entry);
        }

        /// <summary>
        /// The engines' constructors are internal: 042's factory makes them.
        /// </summary>
        public static T CreateEngine<T>(params object[] arguments)
        {
            var constructor = typeof(T).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Single(c => c.GetParameters().Length == arguments.Length &&
                             c.GetParameters().Zip(arguments, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)).All(ok => ok));
            return (T)constructor.Invoke(arguments);
        }

        /// <summary>
        /// The last progress report of an update (the one with updateEnded set). The test goes on
        /// off the reporting thread, since engines report while holding their own locks.
        /// </summary>
        public static Task<(FirmwareUpdateProgressStatus Status, string Message)> EndOf(IFirmwareUpdater updater)
        {
            var end = new TaskCompletionSource<(FirmwareUpdateProgressStatus, string)>(TaskCreationOptions.RunContinuationsAsynchronously);
            updater.ProgressChanged += (percent, status, ended, message) =>
            {
                if (ended)
                {
                    end.TrySetResult((status, message));
                }
            };
            return end.Task;
        }

        public static async Task<T> Within<T>(Task<T> task, TimeSpan timeout)
        {
            if (await Task.WhenAny(task, Task.Delay(timeout)) != task)
            {
                throw new TimeoutException("The update did not end in time");
            }

            return await task;
        }

        public static void WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > timeout)
                {
                    throw new TimeoutException("The simulated headset did not get there in time");
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// A simulator of its own with the test headset alone, so that an update changes no other
        /// test's headset.
        /// </summary>
        public static SimulatedHeadsets SimulateTestHeadset() =>
            new SimulatedHeadsets($"Fenlario Test Headset, 0x0B0E, 0x24A0, 0x24A1, {Serial}, {OriginalVersion}, usb, yes");

        /// <summary>
        /// Switches the simulated headset to firmware update mode, as the device does on the
        /// command to enter it, and waits until the USB bus shows it there.
        /// </summary>
        public static void EnterDfuMode(SimulatedHeadsets simulator, IUsbService usb)
        {
            simulator.Type("dfu " + Serial);
            WaitUntil(() => usb.IsAttached(VendorId.Fenlario, DfuPid), TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// The firmware version the headset reports now, read as a fresh update would read it.
        /// </summary>
        public static async Task<string> ReadFirmwareVersionAsync()
        {
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.GnpFile))
            {
                return (await device.GetFirmwareVersionAsync()).ToString();
            }
        }

        /// <summary>
        /// A build vector package for the test headset beside the image file, holding that file as
        /// its base firmware.
        /// </summary>
        public static string MakePackage(string imageFile, string version)
        {
            var source = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(imageFile), "package")).FullName;
            File.Copy(imageFile, Path.Combine(source, Path.GetFileName(imageFile)));
            File.WriteAllText(Path.Combine(source, "info.xml"), $@"<?xml version=""1.0"" encoding=""utf-8""?>
<buildVector productName=""Fenlario Test Headset"" releaseDate=""2024-05-01"" version=""{version}"">
  <targetUsbPids><usbPid>0x{NormalPid.Value:X4}</usbPid><usbPid>0x{DfuPid.Value:X4}</usbPid></targetUsbPids>
  <files>
    <file name=""{Path.GetFileName(imageFile)}"">
      <content>firmware</content>
      <target>base</target>
      <version>{version}</version>
    </file>
  </files>
</buildVector>");
            var package = Path.ChangeExtension(imageFile, ".zip");
            ZipFile.CreateFromDirectory(source, package);
            return package;
        }

        /// <summary>
        /// A .dfu file in the folder: the CSR header with its comment, an image of the given size, and
        /// the DFU suffix for the ids with its CRC (broken on request).
        /// </summary>
        public static string MakeDfuFile(string folder, string comment, int vendorId, int productId,
            bool breakCrc = false, int imageSize = 3000)
        {
            var header = new byte[16 + 64];
            Encoding.ASCII.GetBytes("CSR-dfu2").CopyTo(header, 0);
            BitConverter.GetBytes((ushort)2).CopyTo(header, 8);
            BitConverter.GetBytes((ushort)header.Length).CopyTo(header, 14);
            Encoding.ASCII.GetBytes(comment).CopyTo(header, 16);
            var image = new byte[imageSize];
            new Random(7).NextBytes(image);

            using (var file = new MemoryStream())
            {
                file.Write(header, 0, header.Length);
                file.Write(image, 0, image.Length);
                foreach (var value in new[] { 0x0190, productId, vendorId, 0x0100 })
                {
                    file.Write(BitConverter.GetBytes((ushort)value), 0, 2);
                }

                file.Write(new byte[] { (byte)'U', (byte)'F', (byte)'D', 16 }, 0, 4);
                var bytes = file.ToArray();
                BitConverter.GetBytes((uint)bytes.Length + 4).CopyTo(bytes, 10);
                var crc = 0xFFFFFFFFu;
                foreach (var b in bytes)
                {
                    crc ^= b;
                    for (var bit = 0; bit < 8; bit++)
                    {
                        crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                    }
                }

                var path = Path.Combine(folder, "firmware.dfu");
                using (var output = File.Create(path))
                {
                    output.Write(bytes, 0, bytes.Length);
                    output.Write(BitConverter.GetBytes(breakCrc ? ~crc : crc), 0, 4);
                }

                return path;
            }
        }
    }
}
