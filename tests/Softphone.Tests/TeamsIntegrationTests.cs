/*
 * Loads the plug-ins, picks a part by its SoftphoneName and checks that its
 * CurrentIntegrationState follows a process named Teams. The part is not connected after Start,
 * connected while a copied sleep binary named Teams runs, and not connected again once that
 * process is killed. Each state change is queued from PropertyChanged so it can be awaited with a
 * timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SoftphoneHost;
using SoftphoneIntegrationPartInterface;
using Xunit;

namespace Softphone.Tests
{
    public class TeamsIntegrationTests
    {
        // 057 looks for the process every 10 s, so each state change can take up to one interval.
        private static readonly TimeSpan StateTimeout = TimeSpan.FromSeconds(15);

        [Fact]
        public void HostComposesTeamsPartWhoseStateFollowsTeamsProcess()
        {
            var pluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");
            using (var host = new PluginHost(pluginFolder, TextWriter.Null))
            {
                var teams = host.Parts.Single(p => p.SoftphoneName == "Microsoft Teams");
                var states = new BlockingCollection<IntegrationState>();
                teams.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "CurrentIntegrationState")
                    {
                        // The state is read inside the handler, at the moment of the change, so
                        // each queued value is the state that change produced.
                        states.Add(teams.CurrentIntegrationState);
                    }
                };

                host.Start();
                Assert.True(teams.IsStarted);
                Assert.False(teams.CurrentIntegrationState.Connected);

                IntegrationState state;
                using (var standIn = StartProcessNamedTeams())
                {
                    // The first change after the process starts must be to connected; any earlier
                    // change to another state would fail this check.
                    Assert.True(states.TryTake(out state, StateTimeout), "no state change while Teams runs");
                    Assert.True(state.Connected);

                    standIn.Kill();
                    standIn.WaitForExit();
                    // Deleted only after WaitForExit, so the binary is no longer in use when its
                    // folder is removed.
                    Directory.Delete(Path.GetDirectoryName(standIn.StartInfo.FileName), true);
                }

                Assert.True(states.TryTake(out state, StateTimeout), "no state change after Teams ended");
                Assert.False(state.Connected);

                host.Stop();
                Assert.False(teams.IsStarted);
            }
        }

        /// <summary>
        /// Stand-in for Microsoft Teams: a copy of sleep named Teams, which is all 057 looks for.
        /// </summary>
        private static Process StartProcessNamedTeams()
        {
            var folder = Path.Combine(Path.GetTempPath(), "Softphone.Tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var teams = Path.Combine(folder, "Teams");
            // Copying under a new file name gives the process that name. chmod is run and awaited
            // so the copy can be executed before Process.Start.
            File.Copy("/bin/sleep", teams);
            Process.Start("chmod", "+x \"" + teams + "\"").WaitForExit();
            // The 60 s sleep outlasts both state waits; the test kills the process long before it
            // would end.
            return Process.Start(new ProcessStartInfo(teams, "60") { UseShellExecute = false });
        }
    }
}
