using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace CytaDor.Tests.FirmwareUpdate
{
    /// <summary>
    /// A simulated GN headset, the firmware update services as 019 and 008 register them over a
    /// DeviceInfo catalogue the test writes, and build vector packages the test makes.
    /// </summary>
    internal sealed class FirmwareUpdateTestSupport : IDisposable
    {
        public const string Serial = "FWU0C0FFEE01";
        public const string DeviceVersion = "2.3.0";
        public const int NormalPid = 0x24C0;
        public const int DfuPid = 0x24C1;

        private readonly string folder = Path.Combine(Path.GetTempPath(), "fwu-" + Guid.NewGuid().ToString("N"));

        public FirmwareUpdateTestSupport(string deviceProtocols = "13+18")
        {
            Simulator = new SimulatedHeadsets(
                $"GnpFile Test Headset, 0x0B0E, 0x{NormalPid:X4}, 0x{DfuPid:X4}, {Serial}, {DeviceVersion}, usb, yes, fwu={deviceProtocols}");
            Directory.CreateDirectory(folder);
        }

        public SimulatedHeadsets Simulator { get; }

        /// <summary>
        /// 019's AddFirmwareUpdate with what 008's CommandFactory adds for it, over a catalogue
        /// whose one entry names the headset with the given protocol id.
        /// </summary>
        public static ServiceProvider CreateServices(int protocolId = 13)
        {
            var deviceInfo = $@"<FenlarioDeviceFirmwareUpdateInfo Version=""1.0"">
  <device name=""GnpFile Test Headset"" usbVendorId=""0x0B0E"" usbProductId=""0x{NormalPid:X4}"" usbDfuVendorId=""0x0B0E"" usbDfuProductId=""0x{DfuPid:X4}"">
    <primaryGnpAddress>8</primaryGnpAddress>
    <fwUpdateProtocolId>{protocolId}</fwUpdateProtocolId>
    <fwUpdateModeCommandType>none</fwUpdateModeCommandType>
  </device>
</FenlarioDeviceFirmwareUpdateInfo>";
            return new ServiceCollection()
                .AddLogging()
                .AddUsbDeviceScanner()
                .AddFirmwareUpdate()
                .AddSingleton<ILogger>(NullLogger.Instance)
                .AddSingleton(new DeviceInfoParser().Parse(deviceInfo))
                // Only the BulkUsb and CSR OTA engines wait for a reboot through it, and no test here
                // runs one of them to the end.
                .AddSingleton<DeviceRebootAwaiter>(new FwuDeviceRebootAwaiter(null))
                .BuildServiceProvider();
        }

        /// <summary>
        /// The headset as 042's device factory makes it from the attached HID device and the
        /// catalogue.
        /// </summary>
        public static async Task<IDevice> OpenHeadsetAsync(ServiceProvider services)
        {
            var scanner = services.GetRequiredService<IUsbDeviceScanner>();
            await scanner.StartAsync();
            var info = scanner.AttachedHidDevices.Single(d => d.SerialNumber.Value == Serial);
            return await services.GetRequiredService<IFwuDeviceFactory>().CreateFwuDeviceAsync(info);
        }

        public static async Task<string> ReadFirmwareVersionAsync()
        {
            using (var services = CreateServices())
            using (var device = await OpenHeadsetAsync(services))
            {
                return (await device.GetFirmwareVersionAsync()).ToString();
            }
        }

        /// <summary>
        /// A build vector zip for the given USB product ids whose upgrade.zip carries the version.
        /// </summary>
        public string MakePackage(string version, params int[] targetPids)
        {
            if (targetPids.Length == 0)
            {
                targetPids = new[] { NormalPid, DfuPid };
            }

            var source = Directory.CreateDirectory(Path.Combine(folder, Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(source, "info.xml"), $@"<?xml version=""1.0"" encoding=""utf-8""?>
<buildVector productName=""GnpFile Test Headset"" releaseDate=""2024-05-01"" version=""{version}"">
  <targetUsbPids>{string.Concat(targetPids.Select(pid => $"<usbPid>0x{pid:X4}</usbPid>"))}</targetUsbPids>
  <files>
    <file name=""upgrade.zip"">
      <content>firmware</content>
      <target>base</target>
      <version>{version}</version>
      <updateOrder>1</updateOrder>
    </file>
  </files>
</buildVector>");
            // Some 60 blocks of 55 bytes: events with a reply awaited at the first block.
            File.WriteAllText(Path.Combine(source, "upgrade.zip"), $"firmware image version={version};" + new string('x', 3200));
            var package = Path.Combine(folder, $"package-{version}-{Guid.NewGuid():N}.zip");
            ZipFile.CreateFromDirectory(source, package);
            return package;
        }

        public string WriteFile(string name, string text)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            Simulator.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
