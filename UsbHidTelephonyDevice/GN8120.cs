/*
 * Flashes the device's LEDs in software. A timer started in the constructor flips a shared on/off
 * phase every LED_FLASH_INTERVAL and writes that phase to each LED whose flash flag is set.
 * SetRinger and SetCallOnHold set or clear the flags, and when flashing ends they write the steady
 * LED state. The three setters require the device lock.
 */
namespace UsbHidTelephonyDevice
{    
    using System.Threading;
    using CytaDor.DeviceApis.UsbHidDevices;


    internal class GN8120 : TelephonyDevice
    {
        private const int USAGE_MULTICOLOR_LED_WHITE = 0x04;
        private const int USAGE_MULTICOLOR_LED_BLUE = 0x06;
        private const int USAGE_MULTICOLOR_LED_GREEN = 0x08;

        private const int USAGE_PAGE_LED = 0x08;
        private const int USAGE_PAGE_VENDOR = 0xFF10;
        private const int USAGE_LED_OFF_HOOK = 0x17;
        private const int USAGE_LED_MICROPHONE = 0x21;

        private readonly Timer ledFlashTimer;
        private bool ledOn;
        private bool flashGreenLed;
        private bool flashWhiteLed;
        private bool flashRedLed;

        internal GN8120(IUsbHidDevice usbDevice)
            : base(usbDevice, true)
        {
            // The timer ticks from construction onward, even when nothing is flashing; a tick with
            // no flag set only flips ledOn.
            ledFlashTimer = new Timer(TimerProc, null, LED_FLASH_INTERVAL, LED_FLASH_INTERVAL);
            hasOutbandRinger = true;
            hasHold = true;
        }

        public override void SetHookState(bool offHook)
        {
            if (!IsLocked) {
                throw new DeviceNotLockedException("Device not locked");
            }
            // Clearing the green flag first keeps later ticks from overwriting the hook LED that
            // the base call sets.
            flashGreenLed = false;
            base.SetHookState(offHook);
        }

        public override void SetRinger(bool ringing, bool noRingTone)
        {
            if (!IsLocked) {
                throw new DeviceNotLockedException("Device not locked");
            }
            // Sets isRinging directly instead of calling base.SetRinger, so ringing here consists
            // of the two flashing LEDs.
            isRinging = ringing;
            flashGreenLed = ringing;
            flashRedLed = ringing;
            // Flashing may have left either LED lit or dark, so both are rewritten from the
            // current hook and mute state.
            if (!ringing) {
                topLevelCollection.SetHidButtonOutput(USAGE_PAGE_LED, USAGE_LED_OFF_HOOK, IsOffHook);
                topLevelCollection.SetHidButtonOutput(USAGE_PAGE_LED, USAGE_LED_MICROPHONE, IsMicrophoneMuted);
            }
        }

        public override void SetCallOnHold(bool onHold)
        {
            if (!IsLocked) {
                throw new DeviceNotLockedException("Device not locked");
            }
            isOnHold = onHold;
            flashWhiteLed = onHold;
            // A tick may have left the white LED on, so it is forced off when hold ends.
            if (!onHold) {
                topLevelCollection.SetHidButtonOutput(USAGE_PAGE_VENDOR, USAGE_MULTICOLOR_LED_WHITE, false);
            }
        }

        internal override void RaiseButtonEvent(ButtonId buttonId, bool? value) {
            // The Flash event, which carries no value, is raised before the VoiceMail event
            // itself.
            if (buttonId == ButtonId.VoiceMail) {
                // Raise an extra event for the Flash button
                base.RaiseButtonEvent(ButtonId.Flash, null);
            }
            base.RaiseButtonEvent(buttonId, value);
        }

        public override void Dispose() {
            // The flags are cleared before the timer is disposed, so a tick that is still running
            // writes nothing.
            flashGreenLed = false;
            flashWhiteLed = false;
            flashRedLed = false;
            ledFlashTimer.Dispose();
            base.Dispose();
        }

        private void TimerProc(object state) {
            // ledOn flips on every tick, so all flashing LEDs share one phase.
            ledOn = !ledOn;
            try {
                if (flashGreenLed) {
                    topLevelCollection.SetHidButtonOutput(USAGE_PAGE_LED, USAGE_LED_OFF_HOOK, ledOn);
                }
                if (flashWhiteLed) {
                    topLevelCollection.SetHidButtonOutput(USAGE_PAGE_VENDOR, USAGE_MULTICOLOR_LED_WHITE, ledOn);
                }
                if (flashRedLed) {
                    topLevelCollection.SetHidButtonOutput(USAGE_PAGE_LED, USAGE_LED_MICROPHONE, ledOn);
                }
            }
            catch {
                // Any failed write stops all flashing, so the error does not recur on every tick.
                flashGreenLed = false;
                flashWhiteLed = false;
                flashRedLed = false;
            }
        }
    }
}
