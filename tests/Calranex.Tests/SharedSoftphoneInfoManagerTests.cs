/*
 * Checks that two SharedSoftphoneInfoManager instances share their softphone info: values that one
 * writes reach the other through SharedInfoUpdated and its properties, and ReferenceCount follows
 * the clients that register and unregister. SharedInfoFolder points both managers at a fresh
 * temporary folder, then puts the variable back and deletes the folder with everything written in
 * it.
 */
using System;
using System.IO;
using System.Threading;
using SharedSoftphoneInfo;
using Xunit;

namespace Calranex.Tests
{
    public class SharedSoftphoneInfoManagerTests
    {
        [Fact]
        public void ValuesWrittenByOneInstanceRaiseSharedInfoUpdatedInTheOther()
        {
            // Created first and so disposed last, which keeps both managers on the test folder for
            // their whole lifetime.
            using (new SharedInfoFolder())
            using (var driver = new SharedSoftphoneInfoManager())
            using (var plugin = new SharedSoftphoneInfoManager())
            {
                // Each instance registers under its own new Guid, so two clients are counted and
                // ReferenceCount reads 2.
                plugin.RegisterClient(Guid.NewGuid());
                var updated = new ManualResetEventSlim();
                plugin.SharedInfoUpdated += (sender, e) => updated.Set();

                driver.RegisterClient(Guid.NewGuid());
                driver.SoftphoneName = "Calranex IP Communicator";
                driver.IsSoftphoneConnected = true;
                driver.CallControlDeviceName = "Fenlario Test Headset";

                // The handler only sets the event, so this waits up to five seconds for the first
                // update before the values are read.
                Assert.True(updated.Wait(TimeSpan.FromSeconds(5)), "no SharedInfoUpdated");
                Assert.Equal(2, plugin.ReferenceCount);
                Assert.True(plugin.IsSoftphoneConnected);
                Assert.Equal("Calranex IP Communicator", plugin.SoftphoneName);
                Assert.Equal("Fenlario Test Headset", plugin.CallControlDeviceName);

                // After the driver unregisters, the plugin's count drops to 1 without any wait.
                driver.UnregisterClient();
                Assert.Equal(1, plugin.ReferenceCount);
                plugin.UnregisterClient();
            }
        }
    }

    /// <summary>
    /// Points the well-known folder of the shared info (LocalApplicationData) at a folder of the
    /// test while it runs.
    /// </summary>
    internal sealed class SharedInfoFolder : IDisposable
    {
        private const string Variable = "XDG_DATA_HOME";

        private readonly string previous;
        private readonly string folder;

        public SharedInfoFolder()
        {
            // Gives a new folder such as ssi-3f2a9c0b71de: the first 12 hex digits of a new Guid.
            folder = Path.Combine(Path.GetTempPath(), "ssi-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            Directory.CreateDirectory(folder);
            previous = Environment.GetEnvironmentVariable(Variable);
            Environment.SetEnvironmentVariable(Variable, folder);
        }

        public void Dispose()
        {
            // When the variable was unset before, previous is null, and setting null removes the
            // variable again.
            Environment.SetEnvironmentVariable(Variable, previous);
            Directory.Delete(folder, true);
        }
    }
}
