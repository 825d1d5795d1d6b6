using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.Tests;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Extensions.DependencyInjection;
using SoftphoneHost;
using SoftphoneIntegrationPartInterface;
using SoftphoneSettingsInterface.Settings;
using Xunit;

namespace LyncIntegration.Tests
{
    /// <summary>
    /// The Lync part (056) as the host drives it, with the simulated headset and the stand-in Lync
    /// client. Its CallManager is one per process, so the tests run one after the other (one class).
    /// </summary>
    public class LyncIntegrationTests
    {
        /// <summary>
        /// Both the simulator's device line and the lookup in AttachedHeadset use this serial.
        /// </summary>
        private const string Serial = "70BF92C1A2B3";
        private const string Headset = "Fenlario Test Headset, 0x0B0E, 0x24A0, 0x24A1, " + Serial + ", 1.8.1, usb, yes";
        /// <summary>
        /// The part stores its settings under this file name, and the tests read that file back to
        /// check what was saved.
        /// </summary>
        private const string SettingsFileName = "Microsoft Skype for Business Integration Module.xml";

        // The part looks for a signed-in client every 10 s.
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Each awaited line of client output may take up to 20 s.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        [Fact]
        public void LineBusyOnHeadsetPublishesBusyOnThePhoneAndRestoresFreeAfter()
        {
            using (var headsets = new SimulatedHeadsets(Headset))
            using (var lync = new LyncStandIn("--signed-in"))
            using (var folder = new TemporaryFolder())
            {
                var part = StartedPart(folder.Path);
                try
                {
                    headsets.Type("press linebusy " + Serial);
                    // Holding line busy on the headset must publish Busy with the on-the-phone
                    // activity. Releasing it must restore Free.
                    lync.WaitFor("published availability Busy, activity 'on-the-phone'", Timeout);

                    headsets.Type("release linebusy " + Serial);
                    lync.WaitFor("published availability Free", Timeout);
                }
                finally
                {
                    part.Stop();
                }
            }
        }

        [Fact]
        public void JackOutWithIntelligentCallTransferOnTransfersTheCallToTheWorkEndpoint()
        {
            using (var headsets = new SimulatedHeadsets(Headset))
            using (var lync = new LyncStandIn("--signed-in --work tel:+15550100"))
            using (var folder = new TemporaryFolder())
            {
                var part = StartedPart(folder.Path);
                try
                {
                    // The two Single calls require the part to expose exactly one settings group
                    // with exactly one setting; anything else throws.
                    var setting = part.Settings.Single().Settings.Single();
                    part.ChangeSetting(setting.Id, new BoolSettingValue(true));
                    // The value read back from Settings must be true, and the part must also have
                    // written it to its settings file in the data folder.
                    Assert.True(((BoolSettingValue)part.Settings.Single().Settings.Single().Value).Value);
                    Assert.Contains("id=\"IntelligentCallTransfer\" value=\"true\"", File.ReadAllText(folder.SettingsFile(SettingsFileName)));

                    lync.Type("incoming sip:caller@example.invalid");
                    lync.Type("answer");
                    // The call must be connected on the client before the headset is unplugged.
                    lync.WaitFor("call 1: Connected", Timeout);

                    // The stand-in client prints the state before the SDK in this process has taken it.
                    Assert.True(SpinWait.SpinUntil(() => LyncClient.GetClient().ConversationManager.Conversations.Any(c => c.State == ConversationState.Active), Timeout));

                    // Pulling the jack with the transfer setting on must transfer the connected
                    // call to the work endpoint given with --work.
                    headsets.Type("jack out " + Serial);
                    lync.WaitFor("call 1: transferred to tel:+15550100", Timeout);

                    // The part takes the call's end on the SDK's thread; it is stopped after that.
                    Thread.Sleep(1000);
                }
                finally
                {
                    part.Stop();
                }
            }
        }

        [Fact]
        public void HostGivesThePartItsDataFolderAndChangesTheSettingByName()
        {
            using (var folder = new TemporaryFolder())
            {
                // The host's data folder lies in the user's application data (XDG_CONFIG_HOME under Mono).
                var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder.Path);
                var output = new StringWriter();
                try
                {
                    // The host loads its parts from the plugins folder beside the tests and writes
                    // its messages to output. The asserts check the last message with EndsWith on
                    // the trimmed text.
                    using (var host = new PluginHost(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins"), output))
                    {
                        host.ChangeSetting("Intelligent Call Transfer", true);
                        Assert.EndsWith("'Intelligent Call Transfer': on", output.ToString().TrimEnd());
                        // The host's folder lies under the config home, and the file name is
                        // joined with a backslash as the part joins it. On Unix that makes a file
                        // beside the Direct folder rather than inside it.
                        var settingsFile = string.Format(@"{0}\{1}", Path.Combine(folder.Path, "Fenlario", "Direct"), SettingsFileName);
                        Assert.Contains("id=\"IntelligentCallTransfer\" value=\"true\"", File.ReadAllText(settingsFile));

                        // An unknown setting name only produces a message. The file must still
                        // hold the true written before.
                        host.ChangeSetting("No Such Setting", false);
                        Assert.EndsWith("No part has a setting named 'No Such Setting'.", output.ToString().TrimEnd());
                        Assert.Contains("value=\"true\"", File.ReadAllText(settingsFile));
                    }
                }
                finally
                {
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
                }
            }
        }

        /// <summary>
        /// Does what the host does: settings folder, presence on, focus, Start, the attached headset;
        /// then waits until the part has found the signed-in client.
        /// </summary>
        private static LyncIntegration StartedPart(string dataFolder)
        {
            var part = new LyncIntegration { DataFolderPath = dataFolder };
            // States are collected from PropertyChanged and handed to this thread, so the loop
            // below can wait for a Connected state with a limit.
            var states = new BlockingCollection<IntegrationState>();
            part.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "CurrentIntegrationState")
                {
                    states.Add(part.CurrentIntegrationState);
                }
            };

            // The host's order is followed: presence publishing on, focus, Start, then the
            // attached headset.
            part.SetPresenceEnabled = true;
            part.SoftphoneInFocus = part.Id;
            part.Start();
            part.DeviceAdded(AttachedHeadset());

            IntegrationState state;
            // The loop waits for a Connected state until a fixed deadline. States that are not
            // Connected are skipped, and the wait continues with the time left.
            var until = DateTime.Now + ConnectTimeout;
            // The remaining time is clamped at zero, because TryTake rejects negative timeouts
            // other than −1 ms, while zero makes it return at once.
            while (states.TryTake(out state, until - DateTime.Now > TimeSpan.Zero ? until - DateTime.Now : TimeSpan.Zero))
            {
                if (state.Connected)
                {
                    return part;
                }
            }

            // On timeout the part is stopped before throwing, since the caller's finally never
            // gets a part to stop.
            part.Stop();
            throw new TimeoutException("The part did not connect to the Lync stand-in.");
        }

        /// <summary>
        /// The simulated headset as the USB scanner (026, registered as 015 registers it) reports it.
        /// </summary>
        private static UsbHidDeviceInfo AttachedHeadset()
        {
            using (var services = new ServiceCollection().AddLogging().AddUsbDeviceScanner().BuildServiceProvider())
            {
                var scanner = services.GetRequiredService<IUsbDeviceScanner>();
                scanner.StartAsync().GetAwaiter().GetResult();
                try
                {
                    // Single throws unless exactly one attached HID device has the serial. The
                    // whole device info is returned, not its paths.
                    return scanner.AttachedHidDevices.Single(d => d.SerialNumber.Value == Serial);
                }
                finally
                {
                    scanner.Stop();
                }
            }
        }

        private sealed class TemporaryFolder : IDisposable
        {
            public TemporaryFolder()
            {
                // The Path property hides System.IO.Path inside this class, so the static methods
                // are called by their full name. Twelve hex characters of a GUID keep folder names
                // apart.
                Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lync-" + Guid.NewGuid().ToString("N").Substring(0, 12));
                Directory.CreateDirectory(Path);
            }

            public string Path { get; }

            /// <summary>
            /// The part names its settings file "&lt;folder&gt;\&lt;name&gt;", as on Windows.
            /// </summary>
            public string SettingsFile(string name) => string.Format(@"{0}\{1}", Path, name);

            /// <summary>
            /// The settings file is deleted by the same backslash name the part uses. On Unix that
            /// name lies beside the folder rather than in it, so deleting the folder alone would
            /// leave the file behind.
            /// </summary>
            public void Dispose()
            {
                File.Delete(SettingsFile(SettingsFileName));
                Directory.Delete(Path, true);
            }
        }
    }
}
