/*
 * Adapts a hook-switch headset. Hook changes go to the audio-link LED when audio link is
 * supported, and ringing is repeated by a timer. SetAudioLinkState and SetMicrophoneMuted check
 * the lock and the device, write an LED output, and change isOffHook or isMuted only after that
 * write succeeds. After a link change or a hook-switch event, OnOnLine and OnLineBusy are raised
 * with the new off-hook value. While ringing, the timer calls the base ringer every
 * RINGER_INTERVAL ms until SetRinger(false) or a failure stops it.
 */
using System.Diagnostics;
using System.Threading;

using GNDeviceInterface;

namespace ValmeRen
{
    internal class GN93X0 : TelephonyDevice
    {
        private const int RINGER_INTERVAL = 3000;
        private Timer ringerTimer;

        public GN93X0(string usbDevicePath, string deviceInstanceId)
            : base(usbDevicePath, deviceInstanceId)
        {
            // The timer is created stopped with an infinite due time. SetRinger restarts it with
            // due time 0, so rings come at 0, 3000 and 6000 ms.
            ringerTimer = new Timer(TimerProc, null, Timeout.Infinite, RINGER_INTERVAL);
            hasHookSwitch = true;
        }

        public override void SetHookState(bool offHook)
        {
            // When audio link is supported, a hook change is shown only through the link LED and
            // its events.
            if (IsAudioLinkSupported)
            {
                SetAudioLinkState(offHook);
            }
            else
            {
                base.SetHookState(offHook);
            }
        }

        public override void SetAudioLinkState(bool linkOpen)
        {
            if (!IsLocked)
            {
                throw new DeviceNotLockedException("Device not locked");
            }
            if (deviceinfo == null)
            {
                throw new DeviceRemovedException("Device has been removed");
            }
            Trace.WriteLine(string.Format("Setting {0}.LED_ON_LINE={1}", Name, linkOpen));
            GN_USB_RetCode r;
            // In firmware 1.0.3.0 it is impossible to set LED_ON_LINE. The workaround for this
            // problem is to set the LED_KEYPAD_DIAL true when link is closed.
            if (FirmwareVersion.Major <= 1)
            {
                r = gnDeviceInterface.GN_USB_SetButtonOutput(deviceinfo.DeviceID,
                                GN_USB_UsagePages.USAGE_GN2300_PAGE_RED_LED, linkOpen ? GN_USB_Usage.USAGE_RED_LED_ON_LINE : GN_USB_Usage.USAGE_RED_LED_KEYPAD_DIAL, true, false);
            }
            else
            {
                r = gnDeviceInterface.GN_USB_SetButtonOutput(deviceinfo.DeviceID,
                                GN_USB_UsagePages.USAGE_GN2300_PAGE_RED_LED, GN_USB_Usage.USAGE_RED_LED_ON_LINE, linkOpen, true);
            }
            // On failure the state update and the events below are skipped.
            if (r != GN_USB_RetCode.GN_USB_SUCCESS)
            {
                Trace.WriteLine(string.Format("ERROR: {0}.LED_ON_LINE={1} failed", Name, linkOpen));
                ThrowDeviceInterfaceException(r);
                return;
            }
            // isOffHook changes only after a successful write, and both notifications then carry
            // that same value.
            isOffHook = linkOpen;
            this.OnOnLine(linkOpen);
            this.OnLineBusy(linkOpen);
        }

        public override void SetMicrophoneMuted(bool muted)
        {
            if (!IsLocked)
            {
                throw new DeviceNotLockedException("Device not locked");
            }
            if (deviceinfo == null)
            {
                throw new DeviceRemovedException("Device has been removed");
            }
            Trace.WriteLine(string.Format("Setting {0}.LED_MICROPHONE_MUTE={1}", Name, muted));
            var r = gnDeviceInterface.GN_USB_SetButtonOutput(deviceinfo.DeviceID,
                            GN_USB_UsagePages.USAGE_GN2300_PAGE_RED_LED, GN_USB_Usage.USAGE_RED_LED_MICROPHONE_MUTE, muted, true);
            if (r != GN_USB_RetCode.GN_USB_SUCCESS)
            {
                Trace.WriteLine(string.Format("ERROR: {0}.LED_MICROPHONE_MUTE={1} failed", Name, muted));
                ThrowDeviceInterfaceException(r);
                return;
            }
            // isMuted changes only after the mute LED write has succeeded.
            isMuted = muted;
        }

        public override void SetRinger(bool ringing, bool noRingTone)
        {
            // When the device is not locked the timer is left as it is, but the base call below
            // still runs.
            if (IsLocked)
            {
                ringerTimer.Change(ringing ? 0 : Timeout.Infinite, RINGER_INTERVAL);
            }
            base.SetRinger(ringing, noRingTone);
        }

        internal override void OnHookSwitchEvent(bool offHook, bool isAbsolute)
        {
            base.OnHookSwitchEvent(offHook, isAbsolute);
            // Reads isOffHook after the base handler has run, not the offHook argument.
            OnOnLine(isOffHook);
            OnLineBusy(isOffHook);
        }

        public override void Dispose()
        {
            ringerTimer.Dispose();
            base.Dispose();
        }

        private void TimerProc(object state)
        {
            // Calls the base ringer directly so this class's SetRinger, and with it the timer, is
            // not touched again. Any exception stops further ticks.
            try
            {
                // Ring the device
                base.SetRinger(true, false);
            }
            catch
            {
                ringerTimer.Change(Timeout.Infinite, RINGER_INTERVAL);
            }
        }
    }
}
