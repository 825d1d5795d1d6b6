/*
 * Tracks attached headsets, picks one as the current call-control device, and forwards that
 * device's button presses to CallManager. DeviceAdded and DeviceRemoved build and prune
 * availableDevices from lists of USB paths while holding deviceLock. A device added while none is
 * current is offered to UpdateCurrentDevice by its audio name, and removing the current device
 * falls back to the first remaining one or to none. Switching goes through ResetCallControlDevice,
 * which unsubscribes the old device and clears its mute, hold, hook and ringer states before
 * CallManager is given the new one. Button events are forwarded only while IsInFocus is set or the
 * sending device reports itself locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ValmeRen;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace PrineFen
{
    internal class HeadsetProvider
    {

        /// <summary>
        /// Receives the user-facing status text, such as "Connected" or "No headset available".
        /// </summary>
        private readonly UpdateStatusMessageDelegate statusMessageDelegate;
        /// <summary>
        /// Keeps devices in the order they were added, which decides the fallback device in
        /// DeviceRemoved. DeviceAdded and DeviceRemoved change it under deviceLock.
        /// </summary>
        public readonly List<ITelephonyDevice> availableDevices;
        /// <summary>
        /// The device whose ButtonInput is subscribed and which CallManager holds as its headset;
        /// null means no device is in use. It is always taken from availableDevices.
        /// </summary>
        private ITelephonyDevice currentDevice;
        /// <summary>
        /// Together with the device's own IsLocked state, this gates whether button events reach
        /// CallManager in OnDeviceButtonEvent.
        /// </summary>
        public bool IsInFocus { get; set; }
        /// <summary>
        /// Serializes DeviceAdded and DeviceRemoved so the list and the current device change
        /// together.
        /// </summary>
        private readonly object deviceLock = new object();

        public HeadsetProvider(UpdateStatusMessageDelegate statusMessageDelegate)
        {
            this.statusMessageDelegate = statusMessageDelegate;
            availableDevices = new List<ITelephonyDevice>();
        }

        /// <summary>
        /// Forgets any current device and all listed devices without resetting or disposing them;
        /// Stop is where that happens.
        /// </summary>
        public void Start()
        {
            Logger.Write("MELTAFENBRIA HeadsetProvider started");            
            statusMessageDelegate("Make sure the softphone is running and you are logged in");
            currentDevice = null;
            availableDevices.Clear();
        }

        /// <summary>
        /// Resets the current device first, while it is still alive, and only then disposes every
        /// listed device. An exception from any step ends Stop quietly and leaves the later steps
        /// undone.
        /// </summary>
        public void Stop(bool serverIsShuttingDown)
        {
            try
            {
                Logger.Write("MELTAFENBRIA HeadsetProvider stopped");

                if (currentDevice != null)
                {
                    // ResetCallControlDevice unsubscribes, resets the device state and releases it.
                    ResetCallControlDevice();
                }

                // The current device is also in this list, so it is disposed here after being
                // reset.
                foreach (var device in availableDevices)
                {
                    device.Dispose();
                }
                availableDevices.Clear();
                statusMessageDelegate("Make sure the softphone is running and you are logged in");

                Logger.Write("MELTAFENBRIA Disconnected from Fenlario Device Service");                                    
            }
            catch (Exception)
            {     
            }            
        }
        public void DeviceAdded(List<string> usbDevicePaths)
        {
            lock (deviceLock)
            {
                //Fenlario devices are composite devices composed of two USB INTERFACES.
                //So the list can contain one or two device paths, instances of the same device.
                //The first path must be used for HID communication,and then it is also used as a identifier of the device
                //The second is the audio control interface.
                string path = String.Empty;
                List<string> deviceInterfacePaths = new List<string>();
                // Worked example: for paths "", "X", "Y", the empty first entry leaves path empty,
                // so "X" becomes path and "Y" goes to the interface list.
                foreach (var devicePath in usbDevicePaths)
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        path = devicePath;
                    }
                    else
                    {
                        deviceInterfacePaths.Add(devicePath);
                    }
                }
                // The first non-empty path is the HID path and becomes the device's identity: the
                // attached headset with that path is handed to the factory. An empty list leaves the
                // path empty.
                ITelephonyDevice device = TelephonyDeviceFactory.CreateInstance(path);
                // The throw happens inside the lock statement, which still releases deviceLock.
                // Nothing is added to the list.
                if (device == null)
                {
                    throw new Exception("Unable to create instance");
                }

                Logger.Write("MELTAFENBRIA Device attached: " + device.Name + ", device path: " + device.UsbDevicePath);
                availableDevices.Add(device);
                // A newly attached device can only become current when no device is in use;
                // otherwise it just waits in the list.
                if (currentDevice == null)
                {
                    UpdateCurrentDevice(device.AudioDeviceName);
                }
            }
        }

        /// <summary>
        /// Removes at most one device per call: the first listed device whose identifying path
        /// appears in the given list.
        /// </summary>
        public void DeviceRemoved(List<string> usbDevicePaths)
        {
            lock (deviceLock)
            {
                ITelephonyDevice deviceToRemove = null;
                foreach (var device in availableDevices)
                {
                    if (usbDevicePaths.Contains(device.UsbDevicePath))
                    {
                        deviceToRemove = device;
                        break;
                    }
                }

                if (deviceToRemove != null)
                {
                    Logger.Write("MELTAFENBRIA Device detached: " + deviceToRemove.Name + ", device path: " + deviceToRemove.UsbDevicePath);
                    availableDevices.Remove(deviceToRemove);
                    //If it's the currentdevice, remove it and set a new current one if possible                
                    if (currentDevice != null && currentDevice == deviceToRemove)
                    {
                        Logger.Write("MELTAFENBRIA Current headset detached: " + deviceToRemove.Name);
                        currentDevice = null;
                        statusMessageDelegate("No headset available");
                        if (availableDevices.Count > 0)
                        {
                            currentDevice = availableDevices[0];
                            Logger.Write("MELTAFENBRIA Switch over to device " + currentDevice.ProductId);
                            this.statusMessageDelegate("Connected");                            
                        }                        
                        //Always set the new current device (null if there is no more available)
                        CallManager.Instance.SetHeadset(currentDevice);
                        //And the input event handlers (to avoid problems when device is attached again)
                        SetEventHandlers();
                    }
                    // Disposed only after it has left the list and after the current device has
                    // been replaced, so no later lookup finds it.
                    deviceToRemove.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Subscribes to the button input of the current device.
        /// </summary>        
        private void SetEventHandlers()
        {
            // Called after the current device changes, either directly from DeviceRemoved or
            // asynchronously from UpdateCurrentDevice.
            if (currentDevice != null)
            {           
                Logger.Write("MELTAFENBRIA Setting button event handler for " + currentDevice.Name);
                // Each call adds one more subscription, so calling it twice for the same device
                // would deliver each press twice.
                currentDevice.ButtonInput += OnDeviceButtonEvent;                
            }
            else
            {
                Logger.Write("MELTAFENBRIA SetEventHandlers(): currentDevice is null");
            }
        }
        
        /// <summary>
        /// Reset the current call control device to its default states and release it
        /// </summary>        
        private void ResetCallControlDevice()
        {
            // With no current device, this only logs and leaves CallManager unchanged.
            if (currentDevice != null)
            {
                try
                {
                    // The default states are written only if Lock succeeds. A failed Lock skips
                    // them without an exception, but the finally block still runs.
                    if (currentDevice.Lock())
                    {
                        currentDevice.ButtonInput -= OnDeviceButtonEvent;               
                        //Reset device input to default states
                        currentDevice.SetMicrophoneMuted(false);
                        currentDevice.SetCallOnHold(false);
                        currentDevice.SetHookState(false);
                        currentDevice.SetRinger(false);
                    }
                }
                catch (Exception e)
                {
                    Logger.Write("MELTAFENBRIA ResetCallControlDevice(): exception while reset state of call control device. " + e.Message);
                }
                finally
                {
                    // Runs whether Lock succeeded, returned false or threw. The device is then
                    // dropped and CallManager is left with no headset, so the caller must set a
                    // new one afterwards.
                    currentDevice.Unlock();
                    currentDevice = null;
                    CallManager.Instance.SetHeadset(null);
                }
            }
            else
            {
                Logger.Write("MELTAFENBRIA ResetCallControlDevice(): currentDevice is null");
            }
        }
        
        
        /// <summary>
        /// Listen for device keypress or headset status changes and send to CallManager
        /// </summary>        
        private void OnDeviceButtonEvent(object sender, ButtonInputEventArgs args)
        {            
            // The device that raised the event is taken from sender rather than currentDevice; a
            // sender of any other type is ignored.
            ITelephonyDevice device = sender as ITelephonyDevice;
            if (device == null) return;

            // For example, a press while the window is not in focus is still forwarded if the
            // device reports itself locked.
            if (IsInFocus || device.IsLocked)
            {
                Logger.Write(string.Format("MELTAFENBRIA  button event: {0} = '{1}' device='{2}' IsInFocus='{3}' device.isLocked='{4}'", args.Button, args.Value.GetValueOrDefault(true), device.Name, IsInFocus, device.IsLocked));
                
                // Handlers may fire on different threads, so presses are handed to CallManager one
                // at a time.
                lock (this)
                {
                    try
                    {
                        switch (args.Button)
                        {                            
                            // A missing Value is read as true throughout this switch. Buttons with
                            // no case here are dropped without a log.
                            case ButtonId.HookSwitch:
                                CallManager.Instance.FromHeadsetHookSwitch(args.Value.GetValueOrDefault(true));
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
                            case ButtonId.PhoneKey0:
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
                            case ButtonId.SpeedDial:
                                // SpeedDial always sends '+' with false, whatever the event's
                                // Value holds.
                                CallManager.Instance.FromHeadsetPhoneKeyNumber('+', false);
                                break;    
                            case ButtonId.PhoneKeyClear:
                                CallManager.Instance.FromHeadsetPhoneKeyClear(args.Value.GetValueOrDefault(true));
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure in CallManager is logged and swallowed, so the device keeps
                        // delivering later events.
                        Logger.Write("MELTAFENBRIA OnDeviceButtonEvent exception: " + e);
                    }
                }                
            } 
            else
            {
                Logger.Write("MELTAFENBRIA button event ignored");
            }
        }

        /// <summary>
        /// Change the current device to the available device matching the given audio device name
        /// </summary>        
        public void UpdateCurrentDevice(string deviceName)
        {
            // The match is a substring test on the given name; the first device whose audio name
            // appears in it is chosen. A null deviceName throws.
            var device = (from dev in availableDevices where deviceName.Contains(dev.AudioDeviceName) select dev).FirstOrDefault();
            // Worked example: with a name "Headset X (USB)" and a listed device whose audio name
            // is "Headset X", the substring test matches and picks that device.
            if (device != null)
            {
                // Asking for the device already in use changes nothing, which avoids a reset and a
                // second subscription.
                if (device != currentDevice)
                {
                    // The old device is released before the new one is stored, because
                    // ResetCallControlDevice works on currentDevice and nulls it.
                    ResetCallControlDevice();
                    currentDevice = device;
                    Logger.Write(
                        String.Format("MELTAFENBRIA : UpdateCurrentDevice - Using device {0}, FW ver: {1}",
                                      device.Name, device.FirmwareVersion));
                    statusMessageDelegate("Connected");
                    // This follows the reset, which had set CallManager's headset to null.
                    CallManager.Instance.SetHeadset(currentDevice);
                    // SetEventHandlers runs asynchronously through the delegate's BeginInvoke, so
                    // this method returns before the button handler is attached and early presses
                    // can be missed.
                    var setEventHandlers = new MethodInvoker(SetEventHandlers);
                    setEventHandlers.BeginInvoke(null,null);
                }
            }
            else if (device == null)
            {
                // No matching device releases the current one and leaves the provider with no
                // headset.
                ResetCallControlDevice();
            }
        }        
    }
}
