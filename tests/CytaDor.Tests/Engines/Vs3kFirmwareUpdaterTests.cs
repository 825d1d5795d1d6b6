/*
 * Runs a VS3K firmware update through ReachFwUpdater and VS3KFirmwareUpdateManager against a
 * simulated device, with the manager using a VcpSdkCmd.exe located beside the test assembly.
 * MakePackage zips a build vector containing the firmware image and IspPart2.iso and, unless told
 * otherwise, the UPT file. UpdateAsync passes the package to the updater along with a
 * ProgressRecorder that collects every reported state and percentage. ReadSystemVersionAsync finds
 * the device by serial number through the same tool, so each test can compare the system version
 * before and after the update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Reach;
using CytaDor.DeviceApis.FirmwareUpdate.VS3K;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CytaDor.Tests.Engines
{
    /// <summary>
    /// The VS3K engine (017) through the Reach updater of the facade (044), running the VcpSdkCmd
    /// stand-in against a simulated Fenlario Reach (a VS3K system of two nodes and an ITE).
    /// </summary>
    [Collection("Headset simulator")]
    public class Vs3kFirmwareUpdaterTests : IDisposable
    {
        private const string Serial = "70BF92C25201";
        /// <summary>
        /// OriginalVersion is the simulator's starting version. NewVersion is the build vector's
        /// version attribute, not the 2.1.0 that each file names, and the device reports this
        /// longer form after a successful update.
        /// </summary>
        private const string OriginalVersion = "1.2.3.10203";
        private const string NewVersion = "2.1.0.20100";
        private static readonly ProductId ReachPid = new ProductId(FenlarioUsbIds.ReachProductId);

        private readonly string folder = Path.Combine(Path.GetTempPath(), "vs3k-" + Guid.NewGuid().ToString("N"));

        public Vs3kFirmwareUpdaterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// The second product id is 0 and the last field is no; the serial and the starting version
        /// come from the constants above.
        /// </summary>
        private static SimulatedHeadsets SimulateReach() =>
            new SimulatedHeadsets($"Fenlario Reach, 0x0B0E, 0x4501, 0, {Serial}, {OriginalVersion}, usb, no");

        /// <summary>
        /// A build vector for the Reach: the VS3K firmware image, its UPT and the ITE image, each
        /// naming the version it carries.
        /// </summary>
        private string MakePackage(bool withUpt = true)
        {
            var source = Directory.CreateDirectory(Path.Combine(folder, "source")).FullName;
            var files = new List<(string Name, string Content)>
            {
                ("reach.bin", "VS3K firmware image, version=2.1.0\n"),
                ("IspPart2.iso", "ITE image, version=2.1.0\n" + new string('\x5A', 200) + new string('S', 64)),
            };
            // Leaving out the UPT file produces the package that the second test expects to be
            // refused.
            if (withUpt)
            {
                files.Add(("reach.upt", "VS3K upgrade task, version=2.1.0\n"));
            }

            // Every file gets an identical entry that differs only in its name. Each entry ends in
            // a newline, so the closing files tag lands on its own line.
            File.WriteAllText(Path.Combine(source, "info.xml"), $@"<?xml version=""1.0"" encoding=""utf-8""?>
<buildVector productName=""Fenlario Reach"" releaseDate=""2024-05-01"" version=""{NewVersion}"">
  <targetUsbPids>
    <usbPid>0x4501</usbPid>
  </targetUsbPids>
  <files>
{string.Concat(files.Select(f => $@"    <file name=""{f.Name}"">
      <content>firmware</content>
      <target>base</target>
      <version>2.1.0</version>
    </file>
"))}  </files>
</buildVector>");
            foreach (var (name, content) in files)
            {
                File.WriteAllText(Path.Combine(source, name), content);
            }

            var zip = Path.Combine(folder, "reach.zip");
            // reach.zip is placed outside source, so the archive does not include itself.
            ZipFile.CreateFromDirectory(source, zip);
            return zip;
        }

        /// <summary>
        /// The VcpSdkCmd stand-in beside the test assembly. (017 starts it by name, which Windows
        /// finds beside the running exe; Mono looks in the working folder and PATH only.)
        /// </summary>
        private static VS3KFirmwareUpdate Tool() =>
            new VS3KFirmwareUpdate(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VcpSdkCmd.exe"));

        private static async Task UpdateAsync(string package, ProgressRecorder progress)
        {
            // The manager wraps the tool from Tool() and is given a reset delay of 3500
            // milliseconds.
            var manager = new VS3KFirmwareUpdateManager(Tool(), resetDelayMilliseconds: 3500);
            using (var updater = new ReachFwUpdater(NullLogger.Instance, manager, progress))
            {
                // allTargets is false, and the device is identified by vendor, product id and the
                // parsed serial.
                await updater.UpdateFirmware(package, VendorId.Fenlario, ReachPid, SerialNumber.Parse(Serial), allTargets: false);
            }
        }

        /// <summary>
        /// The system firmware version the Reach reports, found as the USB hub finds it.
        /// </summary>
        private static async Task<string> ReadSystemVersionAsync()
        {
            // Single throws unless exactly one scanned device has the test serial, so a missing or
            // duplicated simulator entry fails here rather than during the comparison.
            var devices = await new VS3KDeviceScanner(Tool()).ScanDevicesAsync(FenlarioUsbIds.VendorId, new[] { FenlarioUsbIds.ReachProductId });
            return devices.Single(d => d.SerialNumber.Value == Serial).SystemFirmwareVersion;
        }

        [Fact]
        public async Task Updates_both_nodes_and_the_ite_and_the_reach_reports_the_new_version()
        {
            using (SimulateReach())
            {
                // Reading the version first shows the simulator started at OriginalVersion, so a
                // later match with NewVersion comes from the update.
                Assert.Equal(OriginalVersion, await ReadSystemVersionAsync());
                var progress = new ProgressRecorder();

                await UpdateAsync(MakePackage(), progress);

                // Only the last recorded entries are checked: the final state must be Complete and
                // the final percentage 100.
                Assert.Equal(ProgressState.Complete, progress.States.Last());
                Assert.Equal(100, progress.Percentages.Last());
                Assert.Equal(NewVersion, await ReadSystemVersionAsync());
            }
        }

        [Fact]
        public async Task A_package_without_an_upt_fails_before_the_reach_is_touched()
        {
            using (SimulateReach())
            {
                var progress = new ProgressRecorder();

                // ThrowsAsync requires exactly InvalidOperationException, not a subtype of it.
                var error = await Assert.ThrowsAsync<InvalidOperationException>(() => UpdateAsync(MakePackage(withUpt: false), progress));

                Assert.Contains("incomplete", error.Message);
                // With no Complete state recorded and the version unchanged, the refusal left the
                // device as it was.
                Assert.DoesNotContain(ProgressState.Complete, progress.States);
                Assert.Equal(OriginalVersion, await ReadSystemVersionAsync());
            }
        }

        private sealed class ProgressRecorder : IProgressMonitor
        {
            public List<ProgressState> States { get; } = new List<ProgressState>();

            public List<int> Percentages { get; } = new List<int>();

            public void ProgressChanged(int percentage, ProgressState state)
            {
                // One lock around both appends keeps the lists in step, so index i in States and
                // index i in Percentages always come from the same call.
                lock (States)
                {
                    States.Add(state);
                    Percentages.Add(percentage);
                }
            }
        }
    }
}
