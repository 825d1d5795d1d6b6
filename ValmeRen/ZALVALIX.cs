/*
 * Flashes the hook LED while ringing by toggling the base hook state from a timer. SetRinger sets
 * flashHookLed when the device is locked, and when ringing stops it sets the base hook state to
 * false. SetHookState clears the flag, so a real hook change ends the flashing.
 */
using System.Threading;

namespace ValmeRen
{
    internal class ZALVALIX : TelephonyDevice
    {
        private bool ledOn = false;
        private bool flashHookLed = false;
        private Timer ledFlashTimer;

        public ZALVALIX(string usbDevicePath, string deviceInstanceId)
            : base(usbDevicePath, deviceInstanceId)
        {
            // The timer runs from construction, and each tick flips ledOn even when nothing is
            // flashing.
            ledFlashTimer = new Timer(TimerProc, null, LED_FLASH_INTERVAL, LED_FLASH_INTERVAL);
        }

        public override void SetHookState(bool offHook)
        {
            if (IsLocked)
            {
                flashHookLed = false;
            }
            base.SetHookState(offHook);
        }

        public override void SetRinger(bool ringing, bool noRingTone)
        {
            if (IsLocked)
            {
                flashHookLed = ringing;
                if (!ringing)
                {
                    // Leaves the hook state off when ringing stops, whatever phase the last tick
                    // left it in.
                    base.SetHookState(false);
                }
            }
            base.SetRinger(ringing, noRingTone);
        }

        public override void Dispose()
        {
            ledFlashTimer.Dispose();
            base.Dispose();
        }

        private void TimerProc(object state)
        {
            ledOn = !ledOn;
            if (flashHookLed)
            {
                // Errors are ignored and the flag is kept, so flashing goes on at the next tick.
                try
                {
                    // Flash the HOOK LED
                    base.SetHookState(ledOn);
                }
                catch { }
            }
        }
    }
}
