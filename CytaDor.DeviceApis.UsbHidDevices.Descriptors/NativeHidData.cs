/*
 * Owns a pointer to preparsed HID data together with the capabilities read from it, and releases
 * the pointer with HidD_FreePreparsedData when disposed.
 */
namespace CytaDor.DeviceApis.UsbHidDevices.Descriptors
{
    using System;

    internal sealed class NativeHidData : IDisposable
    {
        public NativeHidData(IntPtr preparsedTlcData, NativeMethods.HIDP_CAPS capabilities)
        {
            PreparsedTlcData = preparsedTlcData;
            Capabilities = capabilities;
        }

        public IntPtr PreparsedTlcData { get; private set; }

        public NativeMethods.HIDP_CAPS Capabilities { get; }

        public void Dispose()
        {
            if (PreparsedTlcData != IntPtr.Zero)
            {
                NativeMethods.HidD_FreePreparsedData(PreparsedTlcData);
                // Zeroing the pointer turns a second Dispose call into a no-op instead of a second
                // free.
                PreparsedTlcData = IntPtr.Zero;
            }
        }
    }
}
