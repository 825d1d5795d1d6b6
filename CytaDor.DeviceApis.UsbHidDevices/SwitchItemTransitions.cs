using System.Collections.Generic;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// The switch items that turned on and off between two input reports.
    /// </summary>
    internal class SwitchItemTransitions
    {
        public SwitchItemTransitions(IReadOnlyList<Usage> itemsTurnedOn, IReadOnlyList<Usage> itemsTurnedOff)
        {
            ItemsTurnedOn = itemsTurnedOn;
            ItemsTurnedOff = itemsTurnedOff;
        }

        public IReadOnlyList<Usage> ItemsTurnedOn { get; }

        public IReadOnlyList<Usage> ItemsTurnedOff { get; }
    }
}
