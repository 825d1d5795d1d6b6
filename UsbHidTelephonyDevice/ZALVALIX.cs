/*
 * Flashes the hook indicator while ringing by toggling the hook state through the base class,
 * using a timer that runs for the device's lifetime.
 */
namespace UsbHidTelephonyDevice
{
    using System.Threading;
    using CytaDor.DeviceApis.UsbHidDevices;


    internal class ZALVALIX : TelephonyDevice
    {
        private bool ledOn;
        private bool flashHookLed;
        private Timer ledFlashTimer;

        public ZALVALIX(IUsbHidDevice usbDevice) : base(usbDevice, true) {
            ledFlashTimer = new Timer(TimerProc, null, LED_FLASH_INTERVAL, LED_FLASH_INTERVAL);
        }

        public override void SetHookState(bool offHook) {
            if (IsLocked) {
                // The flag is cleared only when the device is locked; the base call runs either
                // way.
                flashHookLed = false;
            }
            base.SetHookState(offHook);
        }

        public override void SetRinger(bool ringing, bool noRingTone) {
            if (IsLocked) {
                flashHookLed = ringing;
                if (!ringing) {
                    // A tick may have left the device off-hook, so when ringing ends the device is
                    // set back on-hook.
                    base.SetHookState(false);
                }
            }
            base.SetRinger(ringing, noRingTone);
        }

        public override void Dispose() {
            ledFlashTimer.Dispose();
            base.Dispose();
        }

        private void TimerProc(object state) {
            ledOn = !ledOn;
            if (flashHookLed) {
                try {
                    // Errors are ignored, so flashing carries on at later ticks.
                    base.SetHookState(ledOn);
                }
                catch { }
            }
        }
    }
}
