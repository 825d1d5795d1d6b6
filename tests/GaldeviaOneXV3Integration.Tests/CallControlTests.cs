using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Autofac;
using CytaDor.Tests;
using CytaDor.DeviceApis.UsbDeviceScanning;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldeviaOneXV3Integration.Tests
{
    /// <summary>
    /// 043 as the host drives it: the part joins its classes through its Autofac container, finds the
    /// stand-in softphone by process name, registers over its pipe and controls the simulated headset.
    /// </summary>
    public sealed class CallControlTests : IDisposable
    {
        /// <summary>
        /// The serial links the simulator's device line, the "press hook" commands and the HID
        /// lookup in HeadsetPaths.
        /// </summary>
        private const string Serial = "70BF92C1A2B3";

        // The part's first connection attempt comes 10 s after Start.
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(25);
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly SimulatedHeadsets simulator;
        private readonly StandInSoftphone softphone;
        /// <summary>
        /// The part and the call manager resolved after it share one container, so state the part
        /// changes shows up in callManager.
        /// </summary>
        private readonly SoftphoneIntegrationPart part;
        private readonly ICallManager callManager;

        public CallControlTests()
        {
            simulator = new SimulatedHeadsets($"Fenlario Test Headset, 0x0B0E, 0x24A0, 0x24A1, {Serial}, 1.8.1, usb, yes");
            softphone = new StandInSoftphone();

            // Each test gets the part's classes freshly joined by its container.
            IocContainer.Container = null;
            part = new SoftphoneIntegrationPart();
            // IocContainer.Container is null just before the part is constructed, so this Resolve
            // relies on the part's constructor having filled the container anew.
            callManager = IocContainer.Container.Resolve<ICallManager>();

            // The part is focused before Start, as the host does.
            part.SoftphoneInFocus = part.Id;
            part.Start();
            // ConnectTimeout is longer than the 10 s delay before the first connection attempt.
            Assert.True(Eventually(() => part.CurrentIntegrationState.Connected, ConnectTimeout), "not connected to the softphone");
            Assert.True(softphone.TryWaitFor("GetCalls", Timeout), "the part did not ask for the calls");

            // Here the headset is handed over only after the connection and the "GetCalls"
            // request, not before.
            part.DeviceAdded(HeadsetPaths());
            Assert.True(Eventually(() => callManager.Headset != null, Timeout), "no headset");
        }

        [Fact]
        public void IncomingCallRingsHeadset()
        {
            softphone.Type("incoming 5551234 Alice");

            Assert.True(Eventually(() => callManager.Headset.IsRinging, Timeout), "the headset does not ring");
            // Besides the ringing headset, the call manager must list a call in IncomingRing.
            Assert.NotNull(callManager.Calls.FindCall(CallState.IncomingRing));
        }

        [Fact]
        public void HookOnHeadsetAcceptsCall()
        {
            softphone.Type("incoming 5551234 Alice");
            Assert.True(Eventually(() => callManager.Headset.IsRinging, Timeout), "the headset does not ring");

            // The simulator command names the serial, so it acts on this headset.
            simulator.Type($"press hook {Serial}");

            Assert.True(softphone.TryWaitFor("Accept call 1", Timeout), "the softphone got no Accept");
            Assert.True(Eventually(() => callManager.Calls.FindCall(CallState.InProgress) != null, Timeout), "the call is not in progress");
            // Once the call is accepted, the headset must stop ringing.
            Assert.False(callManager.Headset.IsRinging);
        }

        [Fact]
        public void CallEndedBySoftphoneTakesHeadsetBackToIdle()
        {
            softphone.Type("incoming 5551234 Alice");
            Assert.True(Eventually(() => callManager.Headset.IsRinging, Timeout), "the headset does not ring");
            simulator.Type($"press hook {Serial}");
            Assert.True(Eventually(() => callManager.Calls.FindCall(CallState.InProgress) != null, Timeout), "the call is not in progress");
            // At this point the accepted call must have left the headset off hook.
            Assert.True(callManager.Headset.IsOffHook);

            softphone.Type("end 1");

            Assert.True(Eventually(() => callManager.Calls.NumberOfCalls == 0, Timeout), "the call did not end");
            // Idle means neither off hook nor locked. Both must clear after the call list becomes
            // empty.
            Assert.True(Eventually(() => !callManager.Headset.IsOffHook && !callManager.Headset.IsLocked, Timeout), "the headset is not idle");
        }

        [Fact]
        public void StartAfterStopConnectsAgain()
        {
            // The softphone reports the dropped client, so the stop is seen from its side before
            // Start runs again.
            part.Stop();
            Assert.True(softphone.TryWaitFor("client disconnected", Timeout), "the part did not disconnect");
            part.Start();

            // A second Start is shown to connect when the part asks for the calls again. This uses
            // ConnectTimeout because the first attempt after Start is delayed.
            Assert.True(softphone.TryWaitFor("GetCalls:", ConnectTimeout), "the part did not connect again");
        }

        /// <summary>
        /// Stop runs in a try so that, even if it throws, the container is cleared and both child
        /// processes end. Without that, the next test's part would be built on a stale container.
        /// </summary>
        public void Dispose()
        {
            try
            {
                part.Stop();
            }
            finally
            {
                IocContainer.Container = null;
                softphone.Dispose();
                simulator.Dispose();
            }
        }

        /// <summary>
        /// The paths of the simulated headset's HID interfaces, as the host hands them to the part.
        /// </summary>
        private static System.Collections.Generic.List<string> HeadsetPaths()
        {
            // Here the attached devices come from IUsbHidDeviceInfoService directly, without
            // starting and stopping a scanner.
            using (var services = new ServiceCollection().AddLogging().AddUsbDeviceScanner().BuildServiceProvider())
            {
                var headset = services.GetRequiredService<IUsbHidDeviceInfoService>().GetAttachedHidDevices()
                    .Single(d => d.SerialNumber.Value == Serial);
                return headset.TopLevelCollections.Select(c => c.DevicePath.Value).ToList();
            }
        }

        /// <summary>
        /// Polls every 50 ms until the condition holds. A condition that is already true returns at
        /// once. The condition is checked before the clock, so with a 10 s timeout it is tried
        /// about 200 times, then once more before false is returned.
        /// </summary>
        private static bool Eventually(Func<bool> condition, TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed > timeout)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
