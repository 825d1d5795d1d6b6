using System;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// Tells that one switch item turned on or off.
    /// </summary>
    public class InputSwitchEventArgs : EventArgs
    {
        public InputSwitchEventArgs(Usage usage, bool isOn)
        {
            Usage = usage;
            IsOn = isOn;
        }

        public static InputSwitchEventArgs ItemTurnedOn(Usage usage) => new InputSwitchEventArgs(usage, true);

        public static InputSwitchEventArgs ItemTurnedOff(Usage usage) => new InputSwitchEventArgs(usage, false);

        public Usage Usage { get; }

        public bool IsOn { get; }
    }
}
