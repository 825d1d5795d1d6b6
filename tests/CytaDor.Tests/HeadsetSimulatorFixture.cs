using System;
using Xunit;

namespace CytaDor.Tests
{
    /// <summary>
    /// The simulated headsets for the tests of one collection (the socket variable is process-wide,
    /// so tests that use the simulator run one after another).
    /// </summary>
    public sealed class HeadsetSimulatorFixture : IDisposable
    {
        private readonly SimulatedHeadsets simulator = new SimulatedHeadsets(
            "Fenlario Engage 50, 0x0B0E, 0x4001, 0x4002, 00003D733C6F0F, 2.3.0, usb, yes, fwu=13",
            "Fenlario Test Headset, 0x0B0E, 0x24A0, 0x24A1, 70BF92C1A2B3, 1.8.1, usb, yes, fwu=13");

        public void Type(string command) => simulator.Type(command);

        public void Dispose() => simulator.Dispose();
    }

    [CollectionDefinition("Headset simulator")]
    public class HeadsetSimulatorCollection : ICollectionFixture<HeadsetSimulatorFixture>
    {
    }
}
