/*
 * Drives a headset's LEDs to show ringing and hold by flashing them from one shared timer. The
 * constructor starts the timer at LED_FLASH_INTERVAL. Each tick flips ledOn and writes that phase
 * to every LED whose flash flag is set. SetRinger and SetCallOnHold set or clear those flags, and
 * when a state ends they write the LED back to a steady value. SetHookState stops only the green
 * flashing. All three setters throw unless the device is locked.
 */
using System.Threading;

using GNDeviceInterface;

namespace ValmeRen
{
    internal class GN8120: TelephonyDevice
    {
        /// <summary>
        /// Usage value of the white LED on the multicolor LED page, which is written when a call is
        /// on hold.
        /// </summary>
        private const int USAGE_MULTICOLOR_LED_WHITE = 4;
        private const int USAGE_MULTICOLOR_LED_BLUE  = 6;
        private const int USAGE_MULTICOLOR_LED_GREEN = 8;

        /// <summary>
        /// The timer is created running, so ticks arrive even when nothing is flashing; Dispose
        /// stops it.
        /// </summary>
        private readonly Timer ledFlashTimer;
        /// <summary>
        /// Shared flash phase: every flashing LED is written with this one value, so all of them
        /// blink in step.
        /// </summary>
        private bool ledOn = false;
        private bool flashGreenLed = false;
        private bool flashWhiteLed = false;
        private bool flashRedLed = false;

        internal GN8120(string usbDevicePath, string deviceInstanceId)
            : base(usbDevicePath, deviceInstanceId)
        {
            // Due time and period are equal, so the first tick comes one full LED_FLASH_INTERVAL
            // after construction rather than at once.
            ledFlashTimer = new Timer(TimerProc, null, LED_FLASH_INTERVAL, LED_FLASH_INTERVAL);
            hasOutbandRinger = true;
            hasHold = true;
        }

        #region Overrides

        public override void SetHookState(bool offHook)
        {
            if (!IsLocked)
            {
                throw new DeviceNotLockedException("Device not locked");
            }
            // Clearing green flashing before the base call stops later ticks from toggling that
            // LED after the hook state has changed.
            flashGreenLed = false;
            base.SetHookState(offHook);
        }

        public override void SetRinger(bool ringing, bool noRingTone)
        {
            if (!IsLocked)
            {
                throw new DeviceNotLockedException("Device not locked");
            }

            isRinging = ringing;
            // Ringing flashes two LEDs, and the timer toggles both from ledOn on its next tick.
            flashGreenLed = ringing;
            flashRedLed = ringing;

            if (!ringing)
            {
                // Reset led states
                gnDeviceInterface.GN_USB_SetButtonOutput(deviceinfo.DeviceID, GN_USB_UsagePages.USAGE_GN2300_PAGE_RED_LED, 23, IsOffHook, true);
                // Flashing may have stopped in either phase, so each LED is written from the real
                // hook and mute state rather than left as the last tick set it.
                gnDeviceInterface.GN_USB_SetButtonOutput(deviceinfo.DeviceID, GN_USB_UsagePages.USAGE_GN2300_PAGE_RED_LED, GN_USB_Usage.USAGE_RED_LED_MICROPHONE_MUTE, IsMicrophoneMuted, true);
            }
        }

        public override void SetCallOnHold(bool onHold)
        {
            if (!IsLocked)
            {
                throw new DeviceNotLockedException("Device not locked");
            }

            isOnHold = onHold;
            // Hold is shown by flashing the white multicolor LED through the same timer.
            flashWhiteLed = onHold;
            if (!onHold)
            {
                // Reset led state
                gnDeviceInterface.GN_USB_SetButtonOutput(deviceinfo.DeviceID, GN_USB_UsagePages.USAGE_MULTICOLOR_LED_PAGE, USAGE_MULTICOLOR_LED_WHITE, false, true);
            }
        }

        /// <summary>
        /// VoiceMail is forwarded as Flash with no value; every other button event is forwarded
        /// as it is.
        /// </summary>
        internal override void RaiseButtonEvent(ButtonId buttonId, bool? value)
        {
            if (buttonId == ButtonId.VoiceMail)
            {
                // The 'VoiceMail' button has been translated into the 'Flash' button (by the GNDeviceInterface DLL).
                base.RaiseButtonEvent(ButtonId.Flash, null);
            }
            else
            {
                base.RaiseButtonEvent(buttonId, value);
            }
        }

        public override void Dispose()
        {
            // Flags are cleared before the timer is disposed, so a tick that runs during disposal
            // finds nothing to flash.
            flashGreenLed = false;
            flashWhiteLed = false;
            flashRedLed = false;
            ledFlashTimer.Dispose();
            base.Dispose();
        }

        #endregion

        #region Private helpers

        private void TimerProc(object state)
        {
            ledOn = !ledOn;

            // Any exception from a write clears every flag, so later ticks only flip ledOn and
            // write nothing.
            try
            {
                if (flashGreenLed)
                {
                    gnDeviceInterface.GN_USB_SetButtonOutput(deviceinfo.DeviceID, GN_USB_UsagePages.USAGE_GN2300_PAGE_RED_LED, 23, ledOn, true);
                }
                if (flashWhiteLed)
                {
                    gnDeviceInterface.GN_USB_SetButtonOutput(deviceinfo.DeviceID, GN_USB_UsagePages.USAGE_MULTICOLOR_LED_PAGE, USAGE_MULTICOLOR_LED_WHITE, ledOn, true);
                }
                if (flashRedLed)
                {
                    gnDeviceInterface.GN_USB_SetButtonOutput(deviceinfo.DeviceID, GN_USB_UsagePages.USAGE_GN2300_PAGE_RED_LED, GN_USB_Usage.USAGE_RED_LED_MICROPHONE_MUTE, ledOn, true);
                }
            }
            catch
            {
                flashGreenLed = false;
                flashWhiteLed = false;
                flashRedLed = false;
            }
        }

        #endregion
    }
}
