/*
 * An input report that can list the switch usages it holds as on.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    public interface IInputReport : IReport
    {
        IReadOnlyList<Usage> GetSwitchesThatAreOn();
    }
}
