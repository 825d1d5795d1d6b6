/*
 * Chooses a busylight address for a LINK 360 device and switches the busylight through it. The
 * constructor probes for support. If support is already flagged it uses address 0x01. Otherwise,
 * if the proprietary HID interface is present, it queries 0x01, may fall back to 0x04, and sets
 * isSetBusylightSupported from the return codes. SetBusylightState writes through the chosen
 * address and only traces failures.
 */
using System;
using System.Diagnostics;

namespace ValmeRen
{
    internal class LINK360: TelephonyDevice
    {
        /// <summary>
        /// The address stays 0x00 when neither constructor branch runs, for example with no
        /// proprietary interface and no earlier support.
        /// </summary>
        private Byte gnpAddressForBusylight = 0x00;

        public LINK360(string usbDevicePath, string deviceInstanceId)
            :base(usbDevicePath, deviceInstanceId)
        {
            GNDeviceInterface.GN_USB_RetCode gnusbRetVal;

            if (this.isSetBusylightSupported == true)
            {
                gnpAddressForBusylight = (byte)0x01;
            }
            else if ((this.HasProprietaryHidTelephonyInterface == true) && (this.isSetBusylightSupported == false))
            {
                gnpAddressForBusylight = (byte)0x01;
                bool isBusylightOnForLink360;
                gnusbRetVal = gnDeviceInterface.GN_USB_GetBusylightState(this.deviceinfo.DeviceID, gnpAddressForBusylight, out isBusylightOnForLink360);

                // A not-supported reply at 0x01 ends the probe: the address stays 0x01 and support
                // stays false, so SetBusylightState does nothing.
                if (gnusbRetVal == GNDeviceInterface.GN_USB_RetCode.GN_USB_FEATURE_NOT_SUPPORTED_BY_HEADSET)
                {
                    return;
                }
                else if (gnusbRetVal == (GNDeviceInterface.GN_USB_RetCode)11)
                {
                    this.isSetBusylightSupported = true;
                }

                if (isSetBusylightSupported == false)
                {
                    // The address is switched to 0x04 before the query and is kept even if this
                    // probe also reports not supported.
                    gnpAddressForBusylight = (byte)0x04;
                    gnusbRetVal = gnDeviceInterface.GN_USB_GetBusylightState(this.deviceinfo.DeviceID, gnpAddressForBusylight, out isBusylightOnForLink360);
                    if(gnusbRetVal != GNDeviceInterface.GN_USB_RetCode.GN_USB_FEATURE_NOT_SUPPORTED_BY_HEADSET)
                        this.isSetBusylightSupported = true;
                }
            }
        }

        public override void SetBusylightState(bool on)
        {
            // These cases return silently before the lock check, so an unlocked device raises no
            // exception here.
            if ((this.isSetBusylightSupported == false) || (this.HasProprietaryHidTelephonyInterface == false) || (this.IsOutOfRange == true))
            {
                return;
            }
            else
            {
                if (!IsLocked)
                {
                    throw new DeviceNotLockedException("Device not locked");
                }

                // The removal check and the write run together under deviceinfoLockObject.
                lock (this.deviceinfoLockObject)
                {
                    if (deviceinfo == null)
                    {
                        throw new DeviceRemovedException("Device has been removed");
                    }

                    Trace.WriteLine(string.Format("Setting {0}.Busylight state={1} via LINK 360", this.Name, on));
                    var r = gnDeviceInterface.GN_USB_SetBusylightState(deviceinfo.DeviceID, gnpAddressForBusylight, on);

                    // A nonzero result is only traced, and the caller gets no exception.
                    if (r != 0)
                    {
                        Trace.WriteLine(string.Format("ERROR: {0}.Busylight state={1} failed for LINK 360. Error code: {2}", this.Name, on, r));
                    }
                }
            }
        }
    }
}
