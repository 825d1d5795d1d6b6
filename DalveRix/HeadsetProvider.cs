/*
 * Picks which attached USB HID headset drives calls by matching device names against the audio
 * device chosen in the softphone's registry settings, and routes that device's button presses to
 * the CallManager singleton. Start, device arrival, removal of the active device and registry
 * changes only re-arm one one-shot timer. Its tick runs SelectActiveDevice, which rebuilds the
 * active device under deviceLock and hands it to CallManager. The chosen device name is also
 * published through the shared softphone info manager, and Stop detaches the device and the
 * scanner events.
 */
using System;
using System.Linq;
using System.Threading;
using ValmeRen;
using Microsoft.Win32;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using Microsoft.Extensions.DependencyInjection;
using SharedSoftphoneInfo;

namespace DalveRix {
    public class HeadsetProvider : IDisposable {
        /// <summary>
        /// Updated from the shared info manager; OnButtonInput drops presses while this is false
        /// unless the device reports itself locked.
        /// </summary>
        public bool IsInFocus { get; set; }

        /// <summary>
        /// Created disarmed, and every Change call uses an infinite period, so it fires once per
        /// arming. Re-arming before it fires pushes the tick back: a device arrival arming 500 ms,
        /// followed by a registry change 200 ms later, gives one selection 500 ms after the second
        /// event.
        /// </summary>
        private readonly Timer deviceSelectionTimer;
        /// <summary>
        /// Guards activeDevice across the timer thread, scanner callbacks and button input, and is
        /// held while OnButtonInput calls into CallManager.
        /// </summary>
        private readonly object deviceLock = new object();

        private readonly SharedSoftphoneInfoManager sharedSoftphoneInfoManager;
        private readonly RegistryMonitor regMonitor;
        private readonly ServiceProvider deviceServices;
        private readonly IUsbDeviceScanner deviceScanner;

        private ITelephonyDevice activeDevice;
        /// <summary>
        /// Last registry audio device name seen; RegistryChanged compares against it so rewrites
        /// that leave the value unchanged do not trigger reselection.
        /// </summary>
        private string currentCipcAudioDeviceName;

        public HeadsetProvider(SharedSoftphoneInfoManager sharedSoftphoneInfoManager) {
            this.sharedSoftphoneInfoManager = sharedSoftphoneInfoManager;
            IsInFocus = sharedSoftphoneInfoManager.IsInFocus;
            deviceSelectionTimer = new Timer(DeviceSelectionTimerTick, null, Timeout.Infinite, Timeout.Infinite);
            // Any failure here leaves regMonitor, deviceServices or deviceScanner null, and the
            // exception is swallowed.
            try {
                regMonitor = new RegistryMonitor(RegistryHive.CurrentUser, @"Software\Calranex Systems, Inc.\Communicator");
                regMonitor.RegChanged += RegistryChanged;

                deviceServices = new ServiceCollection().AddLogging().AddUsbDeviceScanner().BuildServiceProvider();
                deviceScanner = deviceServices.GetRequiredService<IUsbDeviceScanner>();
                deviceScanner.UsbHidDeviceAdded += OnDeviceAdded;
                deviceScanner.UsbHidDeviceRemoved += OnDeviceRemoved;
                // Its result is not awaited, so the constructor returns while scanning begins.
                deviceScanner.StartAsync();
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Selection happens on the timer thread one second after this returns, not during the
        /// call.
        /// </summary>
        public void Start() {
            // Load sound device from registry and start input monitoring
            regMonitor.Start();
            // Start device loading, 1 sek delay
            deviceSelectionTimer.Change(1000, Timeout.Infinite);
        }

        public void Stop() {
            regMonitor.Stop();

            // Held so the release cannot interleave with a timer tick or with button input.
            lock (deviceLock) {
                if (activeDevice != null) {
                    // The handler is detached before Dispose, and SetHeadset(null) below also
                    // resets CallManager's call flags, so no call state outlives the device.
                    activeDevice.ButtonInput -= OnButtonInput;
                    activeDevice.Dispose();
                    activeDevice = null;
                    CallManager.Instance.SetHeadset(null);
                }
            }

            deviceScanner.UsbHidDeviceAdded -= OnDeviceAdded;
            deviceScanner.UsbHidDeviceRemoved -= OnDeviceRemoved;
        }

        /// <summary>
        /// On device added
        /// </summary>
        private void OnDeviceAdded(object sender, UsbHidDeviceEventArgs args) {
            lock (deviceLock) {
                // Arrivals only matter when nothing is active; a new device plugged in while one
                // is in use does not cause reselection.
                if (activeDevice == null) {
                    deviceSelectionTimer.Change(500, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// On device removed
        /// </summary>
        private void OnDeviceRemoved(object sender, UsbHidDeviceEventArgs args) {
            lock (deviceLock) {
                // If active device
                if (activeDevice != null && args.Device.TopLevelCollections.Any(t => t.DevicePath.Value == activeDevice.UsbDevicePath)) {
                    activeDevice.ButtonInput -= OnButtonInput;
                    activeDevice.Dispose();
                    activeDevice = null;
                    // CallManager still holds the disposed device until the tick 100 ms later runs
                    // SelectActiveDevice, which clears it.
                    deviceSelectionTimer.Change(100, Timeout.Infinite);
                }
            }
        }

        private void RegistryChanged(object sender, EventArgs e) {
            string selectedSoundDevice = GetSelectedAudioDeviceNameInSoftphone();
            // Only a changed name re-arms the timer; equal values, including null compared with
            // null, are ignored.
            if (selectedSoundDevice != currentCipcAudioDeviceName) {
                currentCipcAudioDeviceName = selectedSoundDevice;
                // New sound device. Adjust after 500ms
                deviceSelectionTimer.Change(500, Timeout.Infinite);
            }
        }

        /// <summary>
        /// On button input for selected device
        /// </summary>
        private void OnButtonInput(object sender, ButtonInputEventArgs args) {
            lock (deviceLock) {
                // Verify current device is still selected
                var device = sender as ITelephonyDevice;
                if (device == null) {return;}

                // Ignore button input from none focus application if not locked. Important if someone uses headset without SoftPhone running
                if (IsInFocus || device.IsLocked)
                {
                    // Presses pass when this application is in focus or when the device reports
                    // itself locked; any exception from CallManager is swallowed so it never
                    // reaches the device's event source.
                    try
                    {
                        switch (args.Button) {
                            case ButtonId.HookSwitch:
                                // A missing value is read as true, so a hook event without one
                                // counts as going off hook.
                                CallManager.Instance.FromHeadsetHookSwitch(args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.MicMute:
                                CallManager.Instance.FromHeadsetMicrophoneMute();
                                break;
                            case ButtonId.Redial:
                                CallManager.Instance.FromHeadsetRedial();
                                break;
                            case ButtonId.Flash:
                                CallManager.Instance.FromHeadsetFlash();
                                break;
                            case ButtonId.RejectCall:
                                CallManager.Instance.FromHeadsetRejectCall();
                                break;
                            case ButtonId.FireAlarm:
                                CallManager.Instance.FromHeadsetFireAlarm();
                                break;
                            case ButtonId.PhoneKey0:
                                // Key events likewise treat a missing value as pressed, and each
                                // key maps to the character passed on to the softphone.
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('0', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.PhoneKey1:
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('1', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.PhoneKey2:
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('2', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.PhoneKey3:
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('3', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.PhoneKey4:
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('4', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.PhoneKey5:
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('5', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.PhoneKey6:
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('6', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.PhoneKey7:
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('7', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.PhoneKey8:
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('8', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.PhoneKey9:
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('9', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.PhoneKeyStar:
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('*', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.PhoneKeyPound:
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('#', args.Value.GetValueOrDefault(true));
                                break;
                        }
                    }
                    catch (Exception) {
                    }
                }
            }
        }

        /// <summary>
        /// Handler for device selection timeout
        /// </summary>
        private void DeviceSelectionTimerTick(Object state) {
            // System.Threading.Timer runs this on a thread-pool thread, concurrently with scanner
            // and registry callbacks, which is why selection takes deviceLock.
            SelectActiveDevice();
        }

        /// <summary>
        /// Selecting active device
        /// </summary>
        private void SelectActiveDevice() {
            lock (deviceLock) {
                currentCipcAudioDeviceName = GetSelectedAudioDeviceNameInSoftphone();
                var devices = deviceScanner.AttachedHidDevices;

                // Cleared before the search, and SetHeadset(null) resets CallManager's call flags,
                // so if no device matches or creation fails, nothing is left active.
                activeDevice = null;
                CallManager.Instance.SetHeadset(null);
                // With an empty or missing registry name, the loop and the shared-name updates are
                // skipped, so previously published names stay as they were.
                if (!string.IsNullOrEmpty(currentCipcAudioDeviceName)) {
                    bool foundDevice = false;
                    foreach (var device in devices) {
                        // Substring match of the device name within the registry string; for
                        // example, a registry value "Headset (Model X USB)" matches a device named
                        // "Model X".
                        if (currentCipcAudioDeviceName.Contains(device.Name)) {
                            // Set on a name match even if the device cannot be opened, so the
                            // shared names keep that device's name.
                            foundDevice = true;
                            if (sharedSoftphoneInfoManager != null)
                            {
                                sharedSoftphoneInfoManager.CallControlDeviceName = device.Name;
                                sharedSoftphoneInfoManager.AudioInputDeviceName = device.Name;
                                sharedSoftphoneInfoManager.AudioOutputDeviceName = device.Name;
                            }
                            var path = GetUsbDevicePath(device);
                            // The path itself is not used here; a device with no collection on any
                            // of the three checked usage pages is skipped.
                            if (path != null) {
                                try {
                                    activeDevice = TelephonyDeviceFactory.CreateInstance(device);
                                    if (activeDevice != null) {
                                        CallManager.Instance.SetHeadset(activeDevice);
                                        activeDevice.ButtonInput += OnButtonInput;
                                        // Stops at the first device that opens; if creation throws
                                        // or returns null, the loop tries the next matching
                                        // device.
                                        break;
                                    }
                                }
                                catch (Exception) {
                                }
                            }
                        }
                    }

                    if (!foundDevice) {
                        if (sharedSoftphoneInfoManager != null)
                        {
                            sharedSoftphoneInfoManager.CallControlDeviceName = String.Empty;
                            sharedSoftphoneInfoManager.AudioInputDeviceName = String.Empty;
                            sharedSoftphoneInfoManager.AudioOutputDeviceName = String.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Helper to get the usb path of the collection to use; a device without one is not opened
        /// </summary>
        private string GetUsbDevicePath(UsbHidDeviceInfo deviceInfo) {
            string path = null;
            // Preference order is the GnProtocol collections, then usage page 0x0B, then 0x0C,
            // taking the first collection of the first non-empty group; the result is null when
            // none exist.
            var teleTopCollections = deviceInfo.TopLevelCollections.Where(p => p.MainUsagePage == UsagePage.GnProtocol);
            var telephonyTopCollections = deviceInfo.TopLevelCollections.Where(p => p.MainUsagePage == UsagePage.Get(0x0B));
            var consumerTopCollections = deviceInfo.TopLevelCollections.Where(p => p.MainUsagePage == UsagePage.Get(0x0C));
            if (teleTopCollections.Any()) {
                path = teleTopCollections.FirstOrDefault().DevicePath.Value;
            }
            else if (telephonyTopCollections.Any()) {
                path = telephonyTopCollections.FirstOrDefault().DevicePath.Value;
            }
            else if (consumerTopCollections.Any()) {
                path = consumerTopCollections.FirstOrDefault().DevicePath.Value;
            }
            return path;
        }

        /// <summary>
        /// Read registry for selected audio device in cipc
        /// </summary>
        private string GetSelectedAudioDeviceNameInSoftphone() {
            // Registry.GetValue returns the default "" when the value is missing and null when the
            // key itself is missing; SelectActiveDevice treats both as no device.
            string headsetAudioDevice = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Calranex Systems, Inc.\Communicator", "AudioHeadsetDevice", "");

            // if no headset, search for headset in other hardware
            if (String.IsNullOrEmpty(headsetAudioDevice) || (!headsetAudioDevice.Contains("Fenlario") && !headsetAudioDevice.Contains("GN"))) {
                // Falls back to the handset setting when the headset setting is empty or contains
                // neither of the two checked substrings; the fallback value is returned even if it
                // is also empty.
                headsetAudioDevice = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Calranex Systems, Inc.\Communicator", "AudioHandsetDevice", "");
            }

            return headsetAudioDevice;
        }

        /// <summary>
        /// Dispose does not detach event handlers; Stop is the method that unsubscribes and
        /// releases the active device.
        /// </summary>
        public void Dispose() {
            regMonitor.Dispose();
            deviceScanner.Dispose();
            deviceServices.Dispose();
            deviceSelectionTimer.Dispose();
        }
    }
}
