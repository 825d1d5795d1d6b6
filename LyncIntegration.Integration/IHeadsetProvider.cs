/*
 * Contract for a headset source that is started and stopped, told which USB HID devices come and
 * go, and given focus.
 */
using System.Security.Principal;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace LyncIntegration.Integration
{
    interface IHeadsetProvider
    {
        bool IsInFocus { get; set; }

        void Start();

        void Stop();

        void DeviceAdded(UsbHidDeviceInfo deviceinfo);

        void DeviceRemoved(UsbHidDeviceInfo deviceinfo);
    }
}
