/*
 * Loads the plug-ins folder into a PluginHost, expects exactly one part, and checks that it starts
 * and stops cleanly. The part must be started after Start, still not connected, and stopped after
 * Stop. There must also be no worker-thread exceptions and no "failed" in the host's output.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using SoftphoneHost;
using Xunit;

namespace SametimeIntegration.Tests
{
    public class SametimeIntegrationTests
    {
        [Fact]
        public void HostStartsAndStopsSametimePart()
        {
            var pluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");
            var output = new StringWriter();
            using (var host = new PluginHost(pluginFolder, output))
            {
                // Single fails if the folder yields no part or several.
                var sametime = host.Parts.Single();
                Assert.Equal("IBM Sametime", sametime.SoftphoneName);
                var workerExceptions = new ConcurrentQueue<Exception>();
                // Subscribed before Start, so exceptions raised by the worker while starting are
                // also collected.
                sametime.ExceptionFromWorkerThread += (sender, exception) => workerExceptions.Enqueue(exception);

                host.Start();
                Assert.True(sametime.IsStarted);
                // Without the string table no connection is made, so the part stays unsynchronized.
                Assert.False(sametime.CurrentIntegrationState.Connected);

                host.Stop();
                Assert.False(sametime.IsStarted);
                Assert.Empty(workerExceptions);
                Assert.DoesNotContain("failed", output.ToString());
            }
        }
    }
}
