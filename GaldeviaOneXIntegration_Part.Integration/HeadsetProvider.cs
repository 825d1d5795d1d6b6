using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using ValmeRen;

namespace GaldeviaOneXIntegration_Part.Integration
{
    /// <summary>
    /// Keeps the attached headsets and at most one current device, which is the one handed to
    /// CallManager; the current device's buttons are turned into CallManager calls.
    /// </summary>
    internal class HeadsetProvider
    {
        private const string CONNECTED = "Connected";
        private const string NO_HEADSET_AVAILABLE = "No headset available";
        private const string NOT_CONNECTED = "Not connected to Fenlario Device Service";

        private readonly UpdateStatusMessageDelegate statusMessageDelegate;
        private readonly List<ITelephonyDevice> availableDevices;
        private readonly object deviceLock = new object();
        private ITelephonyDevice currentDevice;
        /// <summary>
        /// The USB scanner's services, through which the device paths the host hands over are
        /// matched to the attached HID devices. Made on Start, disposed on Stop.
        /// </summary>

        public bool IsInFocus { get; set; }

        public HeadsetProvider(UpdateStatusMessageDelegate statusMessageDelegate)
        {
            this.statusMessageDelegate = statusMessageDelegate;
            availableDevices = new List<ITelephonyDevice>();
        }

        public void Start()
        {
            lock (deviceLock)
            {
                Logger.Write("AVAYAONEX HeadsetProvider started");
                // No status here: MainForm starts the provider before its controls exist.
                currentDevice = null;
                availableDevices.Clear();
            }
        }

        public void Stop()
        {
            lock (deviceLock)
            {
                Logger.Write("AVAYAONEX HeadsetProvider stopped");
                if (currentDevice != null)
                {
                    currentDevice.ButtonInput -= OnDeviceButtonEvent;
                    currentDevice = null;
                    CallManager.Instance.SetHeadset(null);
                }

                availableDevices.ForEach(device => device.Dispose());
                availableDevices.Clear();
                statusMessageDelegate(NOT_CONNECTED);
                Logger.Write("AVAYAONEX Disconnected from Fenlario Device Service");
            }
        }

        /// <summary>
        /// Fenlario devices are composite: the first path is the HID interface used for call control
        /// and identifies the device. Throws when the device cannot be opened as a telephony device.
        /// </summary>
        public void DeviceAdded(List<string> usbDevicePaths)
        {
            lock (deviceLock)
            {
                string path = usbDevicePaths.FirstOrDefault(p => !string.IsNullOrEmpty(p)) ?? string.Empty;
                ITelephonyDevice device = TelephonyDeviceFactory.CreateInstance(path);
                if (device == null)
                {
                    throw new Exception("Unable to create instance");
                }

                Logger.Write("AVAYAONEX Device attached: " + device.Name + ", device path: " + device.UsbDevicePath);
                availableDevices.Add(device);
                if (currentDevice == null)
                {
                    SetCurrentDevice(device);
                }
            }
        }

        public void DeviceRemoved(List<string> usbDevicePaths)
        {
            lock (deviceLock)
            {
                ITelephonyDevice removedDevice = availableDevices.FirstOrDefault(device => usbDevicePaths.Contains(device.UsbDevicePath));
                if (removedDevice == null)
                {
                    return;
                }

                Logger.Write("AVAYAONEX Device detached: " + removedDevice.Name + ", device path: " + removedDevice.UsbDevicePath);
                availableDevices.Remove(removedDevice);
                if (removedDevice == currentDevice)
                {
                    // The oldest remaining device takes over; with none left CallManager gets null.
                    removedDevice.ButtonInput -= OnDeviceButtonEvent;
                    currentDevice = null;
                    SetCurrentDevice(availableDevices.FirstOrDefault());
                }
                removedDevice.Dispose();
            }
        }

        private void SetCurrentDevice(ITelephonyDevice device)
        {
            currentDevice = device;
            CallManager.Instance.SetHeadset(device);
            if (device != null)
            {
                Logger.Write(string.Format("AVAYAONEX Using device {0}, FW ver: {1}", device.Name, device.FirmwareVersion));
                device.ButtonInput += OnDeviceButtonEvent;
                statusMessageDelegate(CONNECTED);
            }
            else
            {
                statusMessageDelegate(NO_HEADSET_AVAILABLE);
            }
        }

        /// <summary>
        /// Button presses count only while this softphone is in focus or the device is locked for a
        /// call; a missing press value counts as pressed.
        /// </summary>
        private void OnDeviceButtonEvent(object sender, ButtonInputEventArgs args)
        {
            ITelephonyDevice device = sender as ITelephonyDevice;
            if (device == null)
            {
                return;
            }

            if (!IsInFocus && !device.IsLocked)
            {
                Logger.Write("AVAYAONEX button event ignored");
                return;
            }

            bool pressed = args.Value.GetValueOrDefault(true);
            Logger.Write(string.Format("AVAYAONEX button event: {0} = '{1}' device='{2}' IsInFocus='{3}' device.IsLocked='{4}'", args.Button, pressed, device.Name, IsInFocus, device.IsLocked));
            // One press at a time reaches CallManager.
            lock (this)
            {
                try
                {
                    switch (args.Button)
                    {
                        case ButtonId.HookSwitch:
                            CallManager.Instance.FromHeadsetHookSwitch(pressed);
                            break;
                        case ButtonId.MicMute:
                            CallManager.Instance.FromHeadsetMicrophoneMute();
                            break;
                        case ButtonId.Redial:
                            CallManager.Instance.FromHeadsetRedial();
                            break;
                        case ButtonId.RejectCall:
                            CallManager.Instance.FromHeadsetRejectCall();
                            break;
                        case ButtonId.Flash:
                            CallManager.Instance.FromHeadsetFlash();
                            break;
                        case ButtonId.FireAlarm:
                            CallManager.Instance.FromHeadsetFireAlarm();
                            break;
                        case ButtonId.PhoneKey0:
                        case ButtonId.PhoneKey1:
                        case ButtonId.PhoneKey2:
                        case ButtonId.PhoneKey3:
                        case ButtonId.PhoneKey4:
                        case ButtonId.PhoneKey5:
                        case ButtonId.PhoneKey6:
                        case ButtonId.PhoneKey7:
                        case ButtonId.PhoneKey8:
                        case ButtonId.PhoneKey9:
                            CallManager.Instance.FromHeadsetPhoneKeyNumber((char)('0' + (args.Button - ButtonId.PhoneKey0)), pressed);
                            break;
                        case ButtonId.PhoneKeyStar:
                            CallManager.Instance.FromHeadsetPhoneKeyNumber('*', pressed);
                            break;
                        case ButtonId.PhoneKeyPound:
                            CallManager.Instance.FromHeadsetPhoneKeyNumber('#', pressed);
                            break;
                        case ButtonId.PhoneKeyClear:
                            CallManager.Instance.FromHeadsetPhoneKeyClear(pressed);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Logged and swallowed so the device's event thread keeps running.
                    Logger.Write("AVAYAONEX OnDeviceButtonEvent exception: " + e);
                }
            }
        }
    }
}
