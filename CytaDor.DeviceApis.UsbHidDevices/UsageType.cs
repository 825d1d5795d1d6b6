/*
 * Kinds of HID usage: single button, single value, or value array.
 */
namespace CytaDor.DeviceApis.UsbHidDevices
{
    public enum UsageType
    {
        UsageButton,
        UsageValue,
        UsageValueArray
    }
}
