/*
 * Contract a host uses to pass focus and device changes in, start the connect, report status and
 * shut down.
 */
using System;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace LyncIntegration.Integration
{
    internal interface ISoftphoneInterface
    {
        bool IsInFocus { set; }

        void ConnectToSoftphone();

        void DevicesAdded(UsbHidDeviceInfo deviceinfo);

        void DevicesRemoved(UsbHidDeviceInfo deviceinfo);

        void StopAndClose();

        void UpdateSoftphoneStatus(String msg);
    }
}
