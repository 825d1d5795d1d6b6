/*
 * Drives a hook-switch device that shows line state through LEDs and repeats its ring in software.
 * When an audio link is supported, hook changes go to SetAudioLinkState, which writes the on-line
 * LED according to the firmware version, updates isOffHook and raises the OnLine and LineBusy
 * events. Hook switch input raises the same two events. SetRinger starts a timer that resends the
 * ring.
 */
namespace UsbHidTelephonyDevice
{
    using System.Diagnostics;
    using System.Threading;
    using CytaDor.DeviceApis.UsbHidDevices;


    internal class GN93X0 : TelephonyDevice
    {
        private const int RINGER_INTERVAL = 3000;
        private const int USAGE_PAGE_LED = 0x08;
        private const int USAGE_LED_MICROPHONE = 0x21;
        private const int USAGE_LED_ON_LINE = 0x2A;
        private const int USAGE_LED_OFF_LINE = 0x2B;
        private Timer ringerTimer;

        public GN93X0(IUsbHidDevice usbDevice) : base(usbDevice, true) {
            // A due time of -1 creates the timer stopped; SetRinger starts it.
            ringerTimer = new Timer(TimerProc, null, -1, RINGER_INTERVAL);
            hasHookSwitch = true;
        }

        /// <summary>
        /// Selects the action corresponding to hook state for the specific
        /// device type. Devices that support an audio link get the audio 
        /// link state set instead of the hook state.
        /// </summary>
        /// <param name="offHook">Set to <c>TRUE</c> to off-hook.</param>
        public override void SetHookState(bool offHook) {
            if (IsAudioLinkSupported) {
                SetAudioLinkState(offHook);
            }
            else {
                base.SetHookState(offHook);
            }
        }

        public override void SetAudioLinkState(bool linkOpen) {
            if (!IsLocked) {
                throw new DeviceNotLockedException("Device not locked");
            }
            if (usbDevice == null) {
                throw new DeviceRemovedException("Device has been removed");
            }
            Trace.WriteLine(string.Format("Setting {0}.LED_ON_LINE={1}", Name, linkOpen));
            // Firmware with major version 0 or 1 uses separate on-line and off-line usages and
            // sets one of them true; later firmware writes the state to the on-line usage. For
            // example, linkOpen false on 1.x sets OFF_LINE true, while on 2.x it sets ON_LINE
            // false.
            if (FirmwareVersion.Major <= 1) {
                topLevelCollection.SetHidButtonOutput(USAGE_PAGE_LED, linkOpen ? USAGE_LED_ON_LINE : USAGE_LED_OFF_LINE, true);
            }
            else {
                topLevelCollection.SetHidButtonOutput(USAGE_PAGE_LED, USAGE_LED_ON_LINE, linkOpen);
            }
            isOffHook = linkOpen;
            OnOnLine(linkOpen);     // Emit an On-line event
            OnLineBusy(linkOpen);   // Emit a LineBusy event
        }

        public override void SetMicrophoneMuted(bool muted) {
            if (!IsLocked) {
                throw new DeviceNotLockedException("Device not locked");
            }
            if (usbDevice == null) {
                throw new DeviceRemovedException("Device has been removed");
            }
            Trace.WriteLine(string.Format("Setting {0}.LED_MICROPHONE_MUTE={1}", Name, muted));
            topLevelCollection.SetHidButtonOutput(USAGE_PAGE_LED, USAGE_LED_MICROPHONE, muted);
            isMuted = muted;
        }

        public override void SetRinger(bool ringing, bool noRingTone) {
            if (IsLocked) {
                // A due time of 0 rings at once and then every RINGER_INTERVAL (3000 ms); -1 stops
                // the repeats. When the device is unlocked the timer is left alone, but the base
                // call below still runs.
                ringerTimer.Change(ringing ? 0 : -1, RINGER_INTERVAL);
            }
            base.SetRinger(ringing, noRingTone);
        }

        internal override void OnHookSwitchEvent(bool offHook, bool isAbsolute) {
            base.OnHookSwitchEvent(offHook, isAbsolute);
            // The events carry isOffHook as it stands after the base call has handled the switch.
            OnOnLine(isOffHook);
            OnLineBusy(isOffHook);
        }

        public override void Dispose() {
            ringerTimer.Dispose();
            base.Dispose();
        }


        private void TimerProc(object state) {
            try {
                // Resends the ring on every tick. Repeats end when SetRinger(false) stops the
                // timer or when a call fails.
                base.SetRinger(true, false);
            }
            catch {
                // A failure stops the timer so the same error does not repeat every interval.
                ringerTimer.Change(-1, RINGER_INTERVAL);
            }
        }
    }
}
