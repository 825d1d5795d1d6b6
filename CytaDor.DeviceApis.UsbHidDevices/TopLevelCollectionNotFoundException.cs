/*
 * Exception for a device with no top level collection under the requested main usage page; the
 * message shows the page's Name.
 */
namespace CytaDor.DeviceApis.UsbHidDevices
{
    using System;
    using CytaDor.DeviceApis.UsbDeviceInformation;

    public class TopLevelCollectionNotFoundException : Exception
    {
        public TopLevelCollectionNotFoundException(UsagePage usagePage)
            : base($"A top level collection with the main usage page {usagePage.Name} was not found on the device.")
        {
        }
    }
}
