/*
 * Runs the HID updater engine that installs through a mass storage drive, on a simulated headset
 * with its own serial, PIDs and version. The engine is built by reflection from a logger, the USB
 * service, the scanner factory, the device and a zipped package; after StartUpdateAsync the
 * headset enters update mode, where the simulator presents a folder as its drive, and returns
 * under its normal PID. One test expects 1.3.0 afterwards and the drive gone; the other deletes
 * the drive before the copy and expects a mass storage failure with the headset back on 1.2.0.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FirmwareUpdate.QualcommHid;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using static CytaDor.Tests.Engines.CsrSitelMxUvcTestSupport;

namespace CytaDor.Tests.Engines
{
    /// <summary>
    /// The Qualcomm HID engine (031) on a simulated headset that speaks its update steps. In update
    /// mode the headset presents a USB mass storage drive (a folder the simulator makes, shown by the
    /// native stand-in as the volume of the device); the updater finds it through the device tree,
    /// copies the package onto it, and the headset installs the package from there.
    /// </summary>
    [Collection("Headset simulator")]
    public class QualcommFirmwareUpdaterTests : IDisposable
    {
        /// <summary>
        /// These members hide the statically imported ones of the same names, so every unqualified
        /// NormalPid, DfuPid, Serial and OriginalVersion in this class means the values here.
        /// </summary>
        private const string Serial = "70BF92C25001";
        private const string OriginalVersion = "1.2.0";
        private static readonly ProductId NormalPid = new ProductId(0x2500);
        private static readonly ProductId DfuPid = new ProductId(0x2501);

        private readonly string folder = Path.Combine(Path.GetTempPath(), "qualcomm-" + Guid.NewGuid().ToString("N"));

        public QualcommFirmwareUpdaterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// The PIDs and serial in this line match the constants above.
        /// </summary>
        private static SimulatedHeadsets SimulateQualcommHeadset() =>
            new SimulatedHeadsets($"Fenlario Qualcomm Test Headset, 0x0B0E, 0x2500, 0x2501, {Serial}, {OriginalVersion}, usb, yes, fwu=10");

        private string MakePackage()
        {
            var source = Directory.CreateDirectory(Path.Combine(folder, "source")).FullName;
            // Only the update-mode PID 0x2501 is listed as a target, and the version 1.3.0 appears
            // in the vector, the file entry and the image text.
            File.WriteAllText(Path.Combine(source, "info.xml"), @"<?xml version=""1.0"" encoding=""utf-8""?>
<buildVector productName=""Fenlario Qualcomm Test Headset"" releaseDate=""2024-05-01"" version=""1.3.0"">
  <targetUsbPids>
    <usbPid>0x2501</usbPid>
  </targetUsbPids>
  <files>
    <file name=""qcc.bin"">
      <content>firmware</content>
      <target>base</target>
      <version>1.3.0</version>
    </file>
  </files>
</buildVector>");
            File.WriteAllText(Path.Combine(source, "qcc.bin"), "Qualcomm package, version=1.3.0\n");
            var zip = Path.Combine(folder, "package.zip");
            // The zip holds info.xml and qcc.bin at its root.
            ZipFile.CreateFromDirectory(source, zip);
            return zip;
        }

        /// <summary>
        /// Unlike OpenTestHeadsetAsync, it uses this headset's name and PIDs and the QcsHid
        /// protocol.
        /// </summary>
        private static async Task<FwuDevice> OpenHeadsetAsync(ServiceProvider services)
        {
            var scanner = services.GetRequiredService<IUsbDeviceScanner>();
            await scanner.StartAsync();
            var info = scanner.AttachedHidDevices.Single(device => device.SerialNumber.Value == Serial);
            var entry = new Device("Fenlario Qualcomm Test Headset", VendorId.Fenlario, NormalPid, VendorId.Fenlario, DfuPid,
                ProductTypeId.None, 1, UpdateProtocol.QcsHid, Array.Empty<UpdateProtocol>(), UpdateModeCommandType.None);
            return new FwuDevice(NullLogger.Instance, info, entry);
        }

        /// <summary>
        /// The folder the simulator presents as the headset's update drive.
        /// </summary>
        private static string UpdateDrive() =>
            Path.Combine(Environment.GetEnvironmentVariable("HEADSET_SIM_SOCKET") + ".drives", Serial);

        [Fact]
        public async Task The_headset_installs_the_package_copied_onto_its_drive_and_comes_back_with_the_new_version()
        {
            using (SimulateQualcommHeadset())
            using (var services = CreateServices())
            using (var device = await OpenHeadsetAsync(services))
            {
                var usb = CreateUsbService(services);
                using (var updater = CreateEngine<QualcommHidFirmwareUpdater>((ILogger)NullLogger.Instance, usb,
                           services.GetRequiredService<IUsbDeviceScannerFactory>(), device, MakePackage()))
                {
                    await updater.InitializeAsync();
                    Assert.Equal(PreconditionStatusCode.Ok, await updater.GetPreconditionStatusAsync());
                    Assert.Equal("1.3.0", updater.FirmwareFileVersion.ToString());
                    // Before the update the device reports the simulator's original version.
                    Assert.Equal(OriginalVersion, updater.DeviceFirmwareVersion.ToString());

                    var end = EndOf(updater);
                    await updater.StartUpdateAsync();

                    var (status, message) = await Within(end, TimeSpan.FromSeconds(120));
                    Assert.Equal(FirmwareUpdateProgressStatus.Ended, status);
                    // Checked at once, without WaitUntil, so the end report must not come before
                    // the headset is back on its normal PID.
                    Assert.True(usb.IsAttached(VendorId.Fenlario, NormalPid), message);

                    // The drive went with the update mode.
                    Assert.False(Directory.Exists(UpdateDrive()));
                }

                // A new service provider and device, since the headset has left and returned since
                // device was opened.
                using (var fresh = CreateServices())
                using (var again = await OpenHeadsetAsync(fresh))
                {
                    Assert.Equal("1.3.0", (await again.GetFirmwareVersionAsync()).ToString());
                }
            }
        }

        [Fact]
        public async Task A_drive_that_is_gone_before_the_copy_ends_the_update_with_the_firmware_unchanged()
        {
            using (SimulateQualcommHeadset())
            using (var services = CreateServices())
            using (var device = await OpenHeadsetAsync(services))
            {
                var usb = CreateUsbService(services);
                using (var updater = CreateEngine<QualcommHidFirmwareUpdater>((ILogger)NullLogger.Instance, usb,
                           services.GetRequiredService<IUsbDeviceScannerFactory>(), device, MakePackage()))
                {
                    await updater.InitializeAsync();

                    var end = EndOf(updater);
                    // StartUpdateAsync has to return before the drive appears, or the test could
                    // not remove it during the update.
                    await updater.StartUpdateAsync();

                    // ACCEPT_FILE: the headset leaves and comes back with its update-mode PID and
                    // its drive, which is taken away (as an eject would) before the updater looks
                    // for it.
                    WaitUntil(() => usb.IsAttached(VendorId.Fenlario, DfuPid), TimeSpan.FromSeconds(20));
                    // The drive must exist first, so what the updater meets is a removed drive
                    // rather than one that never appeared.
                    Assert.True(Directory.Exists(UpdateDrive()));
                    // The drive is the folder named after the serial under the path in
                    // HEADSET_SIM_SOCKET plus .drives; deleting it stands for its removal.
                    Directory.Delete(UpdateDrive(), true);

                    var (status, message) = await Within(end, TimeSpan.FromSeconds(60));
                    // Both the status and the message name the missing mass storage device.
                    Assert.Equal(FirmwareUpdateProgressStatus.FailedToDetectUsbMassStorageDevice, status);
                    Assert.Contains("mass storage", message);

                    // The updater sends the headset back to normal mode, with its firmware unchanged.
                    WaitUntil(() => usb.IsAttached(VendorId.Fenlario, NormalPid), TimeSpan.FromSeconds(20));
                }

                using (var fresh = CreateServices())
                using (var again = await OpenHeadsetAsync(fresh))
                {
                    // The original version 1.2.0 shows nothing was installed.
                    Assert.Equal(OriginalVersion, (await again.GetFirmwareVersionAsync()).ToString());
                }
            }
        }
    }
}
