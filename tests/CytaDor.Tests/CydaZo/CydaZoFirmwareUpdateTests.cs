/*
 * Runs the application's entry point against a simulated headset and checks what a user would see:
 * exit code, console progress lines, the log file and the firmware version read back by a second
 * invocation. CydaZoRun.Main runs in-process and returns a Result, and its ToString is the
 * assertion message so that a failure shows the whole output. Within one test the updates build on
 * each other, because each run starts from the version the previous one left, so the order of
 * calls in the second test matters. The camera test instead starts a separate Mono process under a
 * time limit.
 */
using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace CytaDor.Tests.CydaZo
{
    /// <summary>
    /// The default command, firmware update, through Program.Main on a simulated GnpFile headset
    /// (protocol 13): the package goes over, the headset reboots with the new version.
    /// </summary>
    [Collection("Headset simulator")]
    public class CydaZoFirmwareUpdateTests
    {
        /// <summary>
        /// Used with -instanceid; it ends in the same serial as the simulator line, so the same
        /// headset is addressed.
        /// </summary>
        private const string InstanceId = @"USB\VID_0B0E&PID_4001\00003D733C6F0F";

        [Fact]
        public void Update_with_log_file_reaches_the_new_version()
        {
            // 2.3.0 is the starting version that the "update from 2.3.0 to 2.4.0" log line below
            // expects.
            using (new SimulatedHeadsets("Fenlario Engage 50, 0x0B0E, 0x4001, 0x4002, 00003D733C6F0F, 2.3.0, usb, yes, fwu=13"))
            {
                var logs = Path.Combine(CydaZoRun.Folder, "logs");

                // The log goes to the test's folder under the given name, so the file can be read
                // back after the run.
                var run = CydaZoRun.Main("-p", "4001", "-f", CydaZoRun.Package("2.4.0"), "-l", "-loglocation", logs, "-logname", "update.txt");

                Assert.True(run.ExitCode == 0, run.ToString());
                Assert.StartsWith("0%  starting..", run.Output);
                Assert.Contains("100%  complete", run.Output);
                // A fresh Main run reads the version back, so the headset must have come back from
                // its reboot at 2.4.0.
                Assert.Equal("2.4.0", CydaZoRun.Main("-firmwareversion", "-p", "4001").Output.Trim());
                var log = File.ReadAllText(Path.Combine(logs, "update.txt"));
                Assert.Contains("Going to update from 2.3.0 to 2.4.0", log);
                Assert.Contains("Exit code: 0 (Success)", log);
            }
        }

        [Fact]
        public void Update_by_instance_id_serial_number_and_dfu_pid_with_options()
        {
            using (new SimulatedHeadsets("Fenlario Engage 50, 0x0B0E, 0x4001, 0x4002, 00003D733C6F0F, 2.3.0, usb, yes, fwu=13"))
            {
                // DeviceInfo.xml is taken from beside the application's assembly and passed with
                // -x.
                var deviceInfo = Path.Combine(Path.GetDirectoryName(typeof(global::CydaZo.Program).Assembly.Location), "DeviceInfo.xml");
                var instanceId = CydaZoRun.Main("-instanceid", InstanceId, "-f", CydaZoRun.Package("2.4.0"), "-x", deviceInfo);
                Assert.True(instanceId.ExitCode == 0, instanceId.ToString());

                // This package carries the language and region packs, so -lang 0407 and -region 1
                // have matching entries in it.
                var esn = CydaZoRun.Main("-p", "4001", "-esn", "00003D733C6F0F", "-f", CydaZoRun.Package("2.5.0", languagePacks: true), "-lang", "0407", "-region", "1");
                Assert.True(esn.ExitCode == 0, esn.ToString());

                var dfuPid = CydaZoRun.Main("-dfupid", "4002", "-f", CydaZoRun.Package("2.6.0"));
                Assert.True(dfuPid.ExitCode == 0, dfuPid.ToString());
                // Three updates in a row; the version read here is the one from the last of them,
                // 2.6.0.
                Assert.Equal("2.6.0", CydaZoRun.Main("-firmwareversion", "-p", "4001").Output.Trim());

                // Transfer only: the package goes over, but the headset keeps its firmware.
                var transfer = CydaZoRun.Main("-p", "4001", "-f", CydaZoRun.Package("2.7.0"), "-transferonly");
                Assert.True(transfer.ExitCode == 0, transfer.ToString());
                Assert.Contains("100%  complete", transfer.Output);
                Assert.Equal("2.6.0", CydaZoRun.Main("-firmwareversion", "-p", "4001").Output.Trim());
            }
        }

        [Fact]
        public void Failed_flash_of_a_camera_ends_the_run_with_the_failure()
        {
            // A camera instead of a headset, on the simulator line's own product id, 0x2510, which
            // the run below selects.
            using (new SimulatedHeadsets("Fenlario Test Camera, 0x0B0E, 0x2510, 0x2511, 70BF92C25111, 1.2.0, usb, yes, fwu=11"))
            {
                // An empty image, which the MxUvc engine (045) cannot flash.
                var source = Directory.CreateDirectory(Path.Combine(CydaZoRun.Folder, "camera")).FullName;
                // Zero bytes, while the info.xml below still lists the file, so the package is
                // well formed but the image is not.
                File.WriteAllText(Path.Combine(source, "camera.img"), "");
                File.WriteAllText(Path.Combine(source, "info.xml"),
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><buildVector productName=\"Fenlario Test Camera\" releaseDate=\"2024-06-01\" version=\"1.9.0\">" +
                    "<targetUsbPids><usbPid>0x2510</usbPid><usbPid>0x2511</usbPid></targetUsbPids>" +
                    "<files><file name=\"camera.img\"><content>firmware</content><target>base</target><version>1.9.0</version></file></files></buildVector>");
                var package = Path.Combine(CydaZoRun.Folder, "camera.zip");
                ZipFile.CreateFromDirectory(source, package);

                // Runs as a separate process with a 60 second limit; a run that does not end gives
                // exit code -1, which the next assertion reports together with the output.
                var run = CydaZoRun.Process(TimeSpan.FromSeconds(60), "-p", "2510", "-f", package);

                // The cast compares against the application's own exit code enum, so the test
                // follows whatever value that member has.
                Assert.True(run.ExitCode == (int)global::CydaZo.ExitCode.FirmwareUpdateFailed, run.ToString());
                Assert.Contains("Firmware update failed", run.Error);
            }
        }
    }
}
