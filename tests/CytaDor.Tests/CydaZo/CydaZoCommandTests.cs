/*
 * Runs the CydaZo command-line updater against two simulated headsets and checks its exit codes
 * and the text it writes to its output and error streams. A class fixture starts the simulator
 * once for all command tests and disposes it after the last one. Both test classes join one xUnit
 * collection, so their tests run one at a time. Most runs go through CydaZoRun.Main; version and
 * help go through CydaZoRun.Process. The update-info test clears the files it adds before it ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace CytaDor.Tests.CydaZo
{
    /// <summary>
    /// Two simulated headsets of different kinds (GnpFile Engage 50 and a bulk USB headset), as
    /// the device catalogue beside CydaZo lists them.
    /// </summary>
    public sealed class TwoHeadsets : IDisposable
    {
        /// <summary>
        /// The tests expect these descriptors to show up as vendor 0x0B0E with product 0x4001 or
        /// 0x24B0, with the serials and firmware versions 2.3.0 and 1.2.0 given here.
        /// </summary>
        private readonly SimulatedHeadsets simulator = new SimulatedHeadsets(
            "Fenlario Engage 50, 0x0B0E, 0x4001, 0x4002, 00003D733C6F0F, 2.3.0, usb, yes, fwu=13",
            "Fenlario Bulk Test Headset, 0x0B0E, 0x24B0, 0x24B1, 70BF92C1B0B1, 1.2.0, usb, yes, fwu=18");

        /// <summary>
        /// xUnit disposes a class fixture once, after the last test of the class that uses it,
        /// which ends the simulation.
        /// </summary>
        public void Dispose() => simulator.Dispose();
    }

    /// <summary>
    /// Each CydaZo command through Program.Main with the simulated headsets; none of them changes
    /// the headsets' firmware.
    /// </summary>
    [Collection("Headset simulator")]
    public class CydaZoCommandTests : IClassFixture<TwoHeadsets>
    {
        [Fact]
        public void Listattacheddevices_lists_each_headset_once()
        {
            var run = CydaZoRun.Main("-listattacheddevices");

            Assert.Equal(0, run.ExitCode);
            // Lines are split only on '\n', so each may keep a trailing '\r'; the Contains checks
            // below are not affected by it.
            var lines = run.Output.Split('\n');
            // Assert.Single fails on zero matching lines and on two, so a headset listed twice
            // fails the test.
            Assert.Single(lines, l => l.Contains("Fenlario Engage 50"));
            // Each headset appears as a USB instance path built from vendor id, product id and
            // serial, on the same line as its firmware version.
            Assert.Single(lines, l => l.Contains(@"USB\VID_0B0E&PID_4001\00003D733C6F0F") && l.Contains("2.3.0"));
            Assert.Single(lines, l => l.Contains(@"USB\VID_0B0E&PID_24B0\70BF92C1B0B1") && l.Contains("1.2.0"));
        }

        [Fact]
        public void Listdevices_match_firmwareversion_and_checkversion()
        {
            var list = CydaZoRun.Main("-listdevices");
            Assert.Equal(0, list.ExitCode);
            Assert.Contains(list.Output.Split('\n'), l => l.Contains("Fenlario Engage 50") && l.Contains("4001"));

            var match = CydaZoRun.Main("-match", "-p", "4001");
            // Only line breaks are trimmed, so the leading " - " before the matched name is part
            // of the expected text.
            Assert.Equal((0, " - Fenlario Engage 50"), (match.ExitCode, match.Output.Trim('\r', '\n')));

            var version = CydaZoRun.Main("-firmwareversion", "-p", "24B0");
            Assert.Equal((0, "1.2.0"), (version.ExitCode, version.Output.Trim()));

            // The Engage 50 runs 2.3.0: target 2.4.0 gives Older and target 2.3.0 gives OK; the
            // bulk headset runs 1.2.0, so target 1.0.0 gives Newer. The device is picked by -p or
            // by -esn.
            Assert.Contains("[Older]: Device is on an older firmware version: 2.3.0", CydaZoRun.Main("-checkversion", "2.4.0", "-p", "4001").Output);
            Assert.Contains("[OK]: Device is up to date.", CydaZoRun.Main("-checkversion", "2.3.0", "-esn", "00003D733C6F0F").Output);
            Assert.Contains("[Newer]", CydaZoRun.Main("-checkversion", "1.0.0", "-p", "24B0").Output);
        }

        [Fact]
        public void Info_as_json_and_as_table()
        {
            var json = CydaZoRun.Main("-info", "-p", "4001", "-format", "Json");
            Assert.Equal(0, json.ExitCode);
            Assert.Contains("\"serialNumber\": \"00003D733C6F0F\"", json.Output);
            Assert.Contains("\"firmwareVersion\": \"2.3.0\"", json.Output);

            var table = CydaZoRun.Main("-info", "-p", "24B0", "-format", "Tabular");
            Assert.Equal(0, table.ExitCode);
            Assert.Contains(table.Output.Split('\n'), l => l.Contains("Fenlario Bulk Test Headset") && l.Contains("70BF92C1B0B1") && l.Contains("18"));

            // The product id of one headset with the serial number of the other.
            var conflict = CydaZoRun.Main("-info", "-p", "4001", "-esn", "70BF92C1B0B1");
            // Product 4001 belongs to the Engage 50 but serial 70BF92C1B0B1 to the bulk headset,
            // so no device fits both and the run ends with 35.
            Assert.Equal((35, "Error: The provided device identification parameters are in conflict with each other."), (conflict.ExitCode, conflict.Output.Trim()));
        }

        [Fact]
        public void Check_preconditions_tells_a_fitting_package_from_a_foreign_one()
        {
            var ok = CydaZoRun.Main("-check-preconditions", "-p", "4001", "-firmwareZip", CydaZoRun.Package("2.4.0"));
            Assert.Equal((0, "OK"), (ok.ExitCode, ok.Output.Trim()));

            // This package is built for product ids 0x24A0 and 0x24A1, which the 4001 headset does
            // not have; with Json output the run still exits 0 and lists the refusal codes,
            // expected to include 6.
            var foreign = CydaZoRun.Main("-check-preconditions", "-p", "4001", "-firmwareZip", CydaZoRun.Package("3.0.0", "0x24A0 0x24A1"), "-format", "Json");
            Assert.Equal(0, foreign.ExitCode);
            Assert.Contains("\"exitCodes\": [", foreign.Output);
            Assert.Contains("6", foreign.Output);

            var language = CydaZoRun.Main("-check-preconditions", "-p", "4001", "-firmwareZip", CydaZoRun.Package("2.4.0", languagePacks: true), "-lang", "0409");
            // Asking for language 0409 from a package built with language packs is reported as
            // LanguageNotFoundInBuildVector.
            Assert.Contains("LanguageNotFoundInBuildVector", language.Output);
        }

        [Fact]
        public void Addupdateinfo_from_xml_and_json_then_clearupdateinfo()
        {
            var xml = CydaZoRun.WriteFile("extra.xml", @"<FenlarioDeviceFirmwareUpdateInfo Version=""1.0"">
  <device name=""Fenlario Extra Headset"" usbVendorId=""0x0B0E"" usbProductId=""0x24A8"" usbDfuVendorId=""0x0B0E"" usbDfuProductId=""0x24A9"">
    <primaryGnpAddress>8</primaryGnpAddress>
    <fwUpdateProtocolId>13</fwUpdateProtocolId>
    <fwUpdateModeCommandType>none</fwUpdateModeCommandType>
  </device>
</FenlarioDeviceFirmwareUpdateInfo>");
            // The JSON form gives ids in decimal: vendorId 2830 is 0x0B0E, the same vendor as the
            // XML, and productId 9388 is 0x24AC.
            var json = CydaZoRun.WriteFile("extra.json", @"[ { ""name"": ""Fenlario Json Headset"", ""vendorId"": 2830, ""productId"": 9388,
  ""dfuVendorId"": 2830, ""dfuProductId"": 9389, ""minimumFirmwareUpdaterAppVersionWindows"": ""1.0.0"",
  ""primaryGnpAddress"": 8, ""firmwareUpdateProtocolId"": 13, ""firmwareUpdateCommandType"": ""none"" } ]");

            // Clearing first makes the count checked at the end cover only the two files added by
            // this test.
            CydaZoRun.Main("-clearupdateinfo");
            var addXml = CydaZoRun.Main("-addupdateinfo", xml);
            Assert.Equal(0, addXml.ExitCode);
            Assert.Contains("Added device firmware update info for 1 devices:", addXml.Output);
            Assert.Contains(" - Fenlario Extra Headset", addXml.Output);
            Assert.Contains(" - Fenlario Json Headset", CydaZoRun.Main("-addupdateinfo", json).Output);

            var list = CydaZoRun.Main("-listdevices").Output;
            Assert.Contains("Fenlario Extra Headset", list);
            Assert.Contains("Fenlario Json Headset", list);

            var bad = CydaZoRun.Main("-addupdateinfo", CydaZoRun.WriteFile("bad.xml", "not xml"));
            // An unparsable file gives exit code 21 and is not counted among the added files.
            Assert.Equal(21, bad.ExitCode);
            Assert.Contains("Could not parse the specified device firmware update info file", bad.Output);

            var clear = CydaZoRun.Main("-clearupdateinfo");
            // Output is compared untrimmed, so this message must be the whole output, with no
            // trailing line break.
            Assert.Equal((0, "Removed 2 device firmware update info files."), (clear.ExitCode, clear.Output));
            Assert.DoesNotContain("Fenlario Extra Headset", CydaZoRun.Main("-listdevices").Output);
        }

        [Fact]
        public void Update_refusals_map_to_their_exit_codes()
        {
            var package = CydaZoRun.Package("2.4.0");

            // No simulated headset has product 4009, so the update ends with 8, the code the help
            // text describes as no matching device attached.
            var noDevice = CydaZoRun.Main("-p", "4009", "-f", package);
            Assert.Equal(8, noDevice.ExitCode);
            Assert.Contains("100%  failed", noDevice.Output);

            var noFile = CydaZoRun.Main("-p", "4001", "-f", Path.Combine(CydaZoRun.Folder, "missing.zip"));
            // A missing package gives 4 and names the exception on the error stream, not on the
            // output.
            Assert.Equal(4, noFile.ExitCode);
            Assert.Contains("CannotOpenFirmwareFileException", noFile.Error);

            var conflict = CydaZoRun.Main("-p", "4001", "-f", package, "-transferonly", "-deferupdate");
            Assert.Equal(3, conflict.ExitCode);
            Assert.Contains("Conflicting arguments: -transferonly, -deferupdate.", conflict.Error);

            Assert.Equal(45, CydaZoRun.Main("-p", "4001", "-f", package, "-deferupdate").ExitCode);

            var languages = CydaZoRun.Package("2.4.0", languagePacks: true);
            // With the language-pack package, -lang 0409 ends with 14 and -region 7 with 13.
            Assert.Equal(14, CydaZoRun.Main("-p", "4001", "-f", languages, "-lang", "0409").ExitCode);
            Assert.Equal(13, CydaZoRun.Main("-p", "4001", "-f", languages, "-region", "7").ExitCode);

            // Hardware/configuration version 1/1 may only go down to what a constraint allows.
            var constraints = CydaZoRun.WriteFile("constraints.xml", @"<FirmwareVersionConstraints>
  <device usbProductId=""4001""><constraint hw_id=""1"" cfg_id=""1""><minFwVersion>2.3.0</minFwVersion><maxFwVersion>9.9.9</maxFwVersion></constraint></device>
</FirmwareVersionConstraints>");
            // 2.2.0 is below the minimum 2.3.0 for hardware and configuration 1/1, so the update
            // is refused with 23 and the version read next is still 2.3.0.
            Assert.Equal(23, CydaZoRun.Main("-p", "4001", "-f", CydaZoRun.Package("2.2.0"), "-c", constraints).ExitCode);
            Assert.Equal("2.3.0", CydaZoRun.Main("-firmwareversion", "-p", "4001").Output.Trim());
        }
    }

    /// <summary>
    /// What Program.Main does before any device is touched: help, version, argument errors and
    /// the single-instance guard.
    /// </summary>
    [Collection("Headset simulator")]
    public class CydaZoArgumentTests
    {
        [Fact]
        public void Version_and_help_with_exit_code_descriptions()
        {
            // -v and -h print the entry assembly's version, so they run as the program itself.
            var version = CydaZoRun.Process("-v");
            // The run result is the failure message, so a nonzero exit shows what the process
            // produced.
            Assert.True(version.ExitCode == 0, version.ToString());
            // The printed version must equal the assembly version of CydaZo.Program in its string
            // form.
            Assert.Equal(typeof(global::CydaZo.Program).Assembly.GetName().Version.ToString(), version.Output.Trim());

            var help = CydaZoRun.Process("-h");
            Assert.Equal(0, help.ExitCode);
            Assert.Contains("Available Commands:", help.Output);
            Assert.Contains("-listattacheddevices", help.Output);
            Assert.Contains("27: An unexpected error occurred.", help.Output);

            var exitCode = CydaZoRun.Main("-h", "-exitcode", "8");
            // With -exitcode, help prints only the description of that one code.
            Assert.Equal((0, "8: No matching device attached."), (exitCode.ExitCode, exitCode.Output.Trim()));
        }

        /// <summary>
        /// Each row gives the exit code, the error text, then the arguments; the first row passes
        /// none. Rows with 2 are missing arguments, rows with 3 are arguments that cannot be
        /// parsed, such as a 0x prefix on -p or an unknown -format.
        /// </summary>
        [Theory]
        [InlineData(2, "One or more required arguments are missing: The required parameter 'FirmwareFile' is missing")]
        [InlineData(2, "One or more required arguments are missing", "-p", "4001")]
        [InlineData(3, "The following arguments could not understood: bogus", "-listattacheddevices", "-bogus")]
        [InlineData(3, "Invalid argument '0x4001' to the parameter -p", "-p", "0x4001", "-f", "x.zip")]
        [InlineData(3, "Invalid argument 'Xml' to the parameter -format", "-info", "-p", "4001", "-format", "Xml")]
        public void Argument_errors_give_their_exit_code_and_message(int exitCode, string message, params string[] args)
        {
            var run = CydaZoRun.Main(args);

            Assert.Equal(exitCode, run.ExitCode);
            Assert.Contains(message, run.Error);
            // The error itself goes to the error stream, while the hint to run with -h goes to the
            // output.
            Assert.Contains("Run the updater with the -h switch", run.Output);
        }

        [Fact]
        public void A_second_instance_exits_with_1()
        {
            // held tells the test that the other thread owns the mutex; done tells that thread it
            // may release it.
            using (var held = new ManualResetEventSlim())
            using (var done = new ManualResetEventSlim())
            {
                // Another instance holds the guard's mutex.
                var other = new Thread(() =>
                {
                    // A Mutex is reentrant for its owning thread, so it is taken on a separate
                    // thread; taken on the test thread, Main would acquire it again instead of
                    // being refused.
                    using (var mutex = new Mutex(false, @"Global\CydaZoMutex"))
                    {
                        try
                        {
                            // If an earlier owner ended without releasing, WaitOne throws
                            // AbandonedMutexException but the caller still gets ownership, so the
                            // thread goes on.
                            mutex.WaitOne(TimeSpan.FromSeconds(10));
                        }
                        catch (AbandonedMutexException)
                        {
                        }

                        held.Set();
                        done.Wait();
                        // ReleaseMutex must run on the owning thread, which is why the release
                        // waits here for done.
                        mutex.ReleaseMutex();
                    }
                });
                other.Start();
                held.Wait();

                var run = CydaZoRun.Main("-h", "-exitcode", "1");
                // done is set before any assertion, so a failing assertion cannot leave the other
                // thread waiting forever.
                done.Set();
                other.Join();

                Assert.Equal(1, run.ExitCode);
                Assert.Contains("An instance of the application is already running", run.Error);
            }

            // Once the other thread has released the mutex, the same command exits 0.
            Assert.Equal(0, CydaZoRun.Main("-h", "-exitcode", "1").ExitCode);
        }
    }
}
