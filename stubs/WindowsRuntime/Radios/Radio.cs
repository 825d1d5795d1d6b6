// Stand-in for Windows.Devices.Radios.Radio, RadioKind and RadioState (Windows Runtime): the PC
// has one Bluetooth radio, and it is on.
using System.Collections.Generic;
using Windows.Foundation;

namespace Windows.Devices.Radios
{
    public enum RadioKind
    {
        Other = 0,
        WiFi = 1,
        MobileBroadband = 2,
        Bluetooth = 3,
        FM = 4,
    }

    public enum RadioState
    {
        Unknown = 0,
        On = 1,
        Off = 2,
        Disabled = 3,
    }

    public sealed class Radio
    {
        private static readonly Radio Bluetooth = new Radio("Bluetooth", RadioKind.Bluetooth, RadioState.On);

        private Radio(string name, RadioKind kind, RadioState state)
        {
            Name = name;
            Kind = kind;
            State = state;
        }

        public string Name { get; }

        public RadioKind Kind { get; }

        public RadioState State { get; }

        /// <summary>
        /// Never raised: the radio stays on.
        /// </summary>
        public event TypedEventHandler<Radio, object> StateChanged;

        public static IAsyncOperation<IReadOnlyList<Radio>> GetRadiosAsync() =>
            AsyncOperation<IReadOnlyList<Radio>>.Run(() => new[] { Bluetooth });
    }
}
