namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// One HID top-level collection of a USB device: the interface path to open it by and its
    /// main usage page (HIDP_CAPS.UsagePage).
    /// </summary>
    public class UsbHidDeviceInterfaceInfo
    {
        public UsbHidDeviceInterfaceInfo(UsagePage mainUsagePage, DevicePath devicePath)
        {
            MainUsagePage = mainUsagePage;
            DevicePath = devicePath;
        }

        public UsagePage MainUsagePage { get; }

        public DevicePath DevicePath { get; }

        public override string ToString()
        {
            return $"{MainUsagePage} {DevicePath}";
        }
    }
}
