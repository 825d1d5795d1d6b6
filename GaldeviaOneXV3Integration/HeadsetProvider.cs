/*
 * Tracks the telephony headsets attached over USB and forwards their state changes and button
 * presses to the call manager. DeviceAdded and DeviceRemoved keep availableDevices in step with
 * the paths they are given. One device at a time is the current device, and it is assigned to
 * CallManager.Headset whenever it changes. Event handlers are attached to every listed device, and
 * OnDeviceButtonInput makes whichever device sent input the current one before dispatching the
 * button. After construction, every change to the device list or the current device happens under
 * deviceLock; Stop and Dispose unsubscribe and dispose the devices, while Start only drops the
 * references.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autofac;
using ValmeRen;
using System.Linq;

namespace GaldeviaOneXV3Integration
{
    #region Class HeadsetProvider
    /// <summary>
    /// HID headset provider class
    /// </summary>
    public class HeadsetProvider : IHeadsetProvider, IDisposable
    {
        #region Fields

        // Provider status
        private ITelephonyDevice currentDevice = null;
        /// <summary>
        /// Every headset reported by DeviceAdded and not yet removed, in order of arrival; that
        /// order decides which device takes over when the current one is detached.
        /// </summary>
        private readonly List<ITelephonyDevice> availableDevices;

        /// <summary>
        /// Looks up the attached headset by its path; created on the first attach and dropped on Dispose.
        /// </summary>
        /// <summary>
        /// Singleton logger
        /// </summary>
        private ILogger logger;

        // Dispose status
        private bool disposed = false;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether this instance is application in focus.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is in focus; otherwise, <c>false</c>.
        /// </value>
        public bool IsInFocus { get; set; }

        /// <summary>
        /// Receives every headset event this class forwards; Stop, DeviceAdded, DeviceRemoved and
        /// OnDeviceButtonInput assign its Headset property when they change the current device.
        /// </summary>
        public ICallManager CallManager { get; private set; }
        #endregion


        // Mutually excludes device changes
        private readonly object deviceLock = new object();

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="HeadsetProvider" /> class.
        /// </summary>
        public HeadsetProvider(ICallManager callmanager)
        {
            // The logger comes from the shared container rather than from the constructor, so
            // creating this class also resolves that container, building it on first use.
            logger = IocContainer.Container.Resolve<ILogger>();

            availableDevices = new List<ITelephonyDevice>();
            CallManager = callmanager;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Start the HID provider
        /// </summary>
        public void Start()
        {
            // Start drops the references without disposing or unsubscribing the devices, and
            // leaves CallManager.Headset as it was; Stop is the method that releases them.
            lock (deviceLock)
            {
                logger.Write("AVAYAONEXV3: HeadsetProvider.Start");
                currentDevice = null;
                availableDevices.Clear();
            }
        }

        /// <summary>
        /// Stop the HID provider
        /// </summary>
        public void Stop()
        {
            lock (deviceLock)
            {
                logger.Write("AVAYAONEXV3: HeadsetProvider.Stop");
                try
                {
                    // Clear the remaining after terminate the session.
                    if (currentDevice != null)
                    {
                        currentDevice = null;
                        // Cleared here so the call manager no longer holds a reference to a device
                        // that is disposed a few lines below.
                        CallManager.Headset = null;
                    }
                    // Handlers must be removed while the devices are still in the list, because
                    // ReSetEventHandlers only walks availableDevices; it takes deviceLock again,
                    // which the re-entrant lock allows on the same thread.
                    ReSetEventHandlers();
                    // Every device, current or not, is disposed before the list is emptied.
                    availableDevices.ForEach(d => d.Dispose());
                    availableDevices.Clear();

                    logger.Write("AVAYAONEXV3: Disconnected from Fenlario Device Service");
                }
                catch (Exception e)
                {
                    // Failures are logged and swallowed, so Stop never throws; a failure part way
                    // through leaves the remaining devices in the list.
                    logger.Write("AVAYAONEXV3: HeadsetProvider.Stop - Exception: '" + e.Message + "'");
                }
            }
        }

        /// <summary>
        /// Device added
        /// </summary>
        /// <param name="usbDevicePaths">The USB device paths.</param>
        /// <exception cref="System.Exception">Unable to create instance</exception>
        public void DeviceAdded(List<string> usbDevicePaths)
        {
            lock (deviceLock)
            {
                // The first non-empty path becomes the device path: an empty entry leaves
                // firstPathElement empty, so the next path replaces it. For paths empty, A, B this
                // gives A, with B in otherPathElements; an empty or all-empty list hands an empty
                // path to the factory.
                var firstPathElement = string.Empty;
                var otherPathElements = new List<string>();
                foreach (var path in usbDevicePaths)
                {
                    if (string.IsNullOrEmpty(firstPathElement))
                    {
                        firstPathElement = path;
                    }
                    else
                    {
                        otherPathElements.Add(path);
                    }
                }

                // The attached headset that has the main path is handed to the factory.
                var newDevice = TelephonyDeviceFactory.CreateInstance(firstPathElement);
                // If the factory returns no device, the exception leaves the lock and nothing is
                // added to the list or handed to the call manager.
                if (newDevice == null)
                {
                    throw new Exception("Unable to create instance");
                }
                logger.Write("AVAYAONEXV3: Device attached: " + newDevice.Name + ", device path: " + newDevice.UsbDevicePath);
                // The device joins the list even when another device is already current, so it can
                // take over later or become current through its own button input.
                availableDevices.Add(newDevice);

                // Only a device arriving while none is current becomes current; later arrivals
                // leave the current device unchanged.
                if (currentDevice == null)
                {
                    currentDevice = newDevice;
                    CallManager.Headset = currentDevice;
                    // SetEventHandlers runs on a thread-pool thread through the delegate's
                    // BeginInvoke. It waits for deviceLock, so it subscribes only after this
                    // method has released the lock, and it subscribes every device in the list at
                    // that moment.
                    new MethodInvoker(SetEventHandlers).BeginInvoke(null, null);
                    logger.Write(string.Format(
                        "AVAYAONEXV3: HeadsetProvider.DeviceAdded - Call control device = '{0}', FW ver: {1}",
                        newDevice.Name, newDevice.FirmwareVersion));
                }
            }
        }

        /// <summary>
        /// Device removed
        /// </summary>
        /// <param name="usbDevicePaths">The USB device paths.</param>
        public void DeviceRemoved(List<string> usbDevicePaths)
        {
            lock (deviceLock)
            {
                // Only the first listed device whose path appears in the given paths is removed; a
                // list matching no known device does nothing.
                var removedDevice = availableDevices.FirstOrDefault(device => usbDevicePaths.Contains(device.UsbDevicePath));
                if (removedDevice!=null)
                {
                    // Remove device and reset control if removed device was the current control device
                    logger.Write("AVAYAONEXV3: Device detached: " + removedDevice.Name + ", device path: " + removedDevice.UsbDevicePath);
                    availableDevices.Remove(removedDevice);
                    // Line busy is reported as false for any detached device, current or not,
                    // before a switch-over is considered.
                    CallManager.FromHeadsetLineBusyChanged(false);
                    if (currentDevice!=null && Equals(currentDevice, removedDevice))
                    {
                        logger.Write("AVAYAONEXV3: HeadsetProvider.DeviceRemoved - Current headset detached: " + removedDevice.Name);
                        currentDevice = null;
                        // The removed device has already left the list, so this unsubscribes only
                        // the remaining devices.
                        ReSetEventHandlers();
                        // Set new control device if available
                        if (availableDevices.Count > 0)
                        {
                            // The first remaining device in list order, the earliest
                            // still-attached arrival, takes over; with none left currentDevice
                            // stays null.
                            currentDevice = availableDevices[0];
                            logger.Write("AVAYAONEXV3: HeadsetProvider.DeviceRemoved - Switch over to device " + currentDevice.ProductId);
                        }
                        // The call manager is updated even when no device remains, which sets its
                        // headset to null.
                        CallManager.Headset = currentDevice;
                        // Runs on this thread while deviceLock is held, which the re-entrant lock
                        // allows, and re-subscribes the remaining devices that ReSetEventHandlers
                        // just unsubscribed.
                        SetEventHandlers();
                        CallManager.FromHeadsetLineBusyChanged(false);

                    }
                    // Disposed last, once it is out of the list and no longer current.
                    removedDevice.Dispose();
                }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Set event handlers
        /// </summary>
        private void SetEventHandlers()
        {
            lock (deviceLock)
            {
                // Handlers go on every listed device, not only the current one, so input from any
                // attached headset reaches this class.
                logger.Write("AVAYAONEXV3: HeadsetProvider.SetEventHandlers - Setting state event handler for all devices");
                availableDevices.ForEach(d => d.StateChanged += OnDeviceStateEvent);
                availableDevices.ForEach(d => d.ButtonInput += OnDeviceButtonInput);
            }
        }

        /// <summary>
        /// Re-set event handlers
        /// </summary>
        private void ReSetEventHandlers()
        {
            lock (deviceLock)
            {
                // Removal covers only the devices currently in the list, mirroring
                // SetEventHandlers.
                logger.Write("AVAYAONEXV3: HeadsetProvider.ReSetEventHandlers - Re-Setting state event handler for all devices");
                availableDevices.ForEach(d => d.StateChanged -= OnDeviceStateEvent);
                availableDevices.ForEach(d => d.ButtonInput -= OnDeviceButtonInput);
            }
        }

        /// <summary>
        /// Gets called when the device state changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="state">Source of the event.</param>
        private void OnDeviceStateEvent(object sender, StateChangeEventArgs state)
        {
            // Runs without deviceLock and reacts to events from any subscribed device, current or
            // not; state IDs other than these two are dropped.
            switch (state.State)
            {
                case StateId.LineBusy: // Offhook/onhook on headset, device side also
                    CallManager.FromHeadsetLineBusyChanged(state.Value);
                    break;
                case StateId.IdleBusy:
                    CallManager.FromHeadsetIdleBusyChanged(state.Value);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets called when the device button pressed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ButtonInputEventArgs"/> instance containing the event data.</param>
        private void OnDeviceButtonInput(object sender, ButtonInputEventArgs args)
        {
            lock (deviceLock)
            {
                // Input from a sender that is not a telephony device, or from one no longer in the
                // list, is dropped without logging.
                var device = sender as ITelephonyDevice;
                if (device == null || !availableDevices.Contains(device))
                {
                    return;
                }

                // A missing button value is treated as true, both in this log line and in the
                // dispatch below.
                logger.Write("AVAYAONEXV3: HeadsetProvider.OnDeviceButtonInput - " + device.Name + string.Format(" button event: {0} = {1} IsInFocus='{2}' IsLocked='{3}'", args.Button, args.Value ?? true, IsInFocus, device.IsLocked));

                // Input is acted on only while the application has focus or the sending device is
                // locked; otherwise it falls through to the ignored log line.
                if (IsInFocus || device.IsLocked)
                {
                    try
                    {
                        // Always reset all other devices that are not the last that caused a button event
                        currentDevice = device;
                        // The sending device becomes current and the call manager's headset, even
                        // if another device was current before.
                        CallManager.Headset = device;

                        // While a call is ringing in, each other device that is locked is taken
                        // back to idle: ringer off, hold off, hook off, then unlocked. Each device
                        // has its own try, so one failing device does not stop the rest.
                        if(CallManager.Calls.FindCall(CallState.IncomingRing) != null)
                        {
                            availableDevices.ForEach(d =>
                            {
                                if (!Equals(d, device))
                                {
                                    try
                                    {
                                        if(d.IsLocked)
                                        {
                                            d.SetRinger(false);
                                            d.SetCallOnHold(false);
                                            d.SetHookState(false);
                                            d.Unlock();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Write("AVAYAONEXV3: HeadsetProvider.OnDeviceButtonInput - Exception reset " + e.Message);
                                    }
                                }
                            });
                        }

                        // Direct call action
                        switch (args.Button)
                        {
                            case ButtonId.HookSwitch:
                                // The hook switch passes the button value, defaulting to true when
                                // the device sent none.
                                CallManager.FromHeadsetHookSwitch(args.Value ?? true);
                                break;
                            case ButtonId.MicMute:
                                CallManager.FromHeadsetMicrophoneMute();
                                break;
                            case ButtonId.Redial:
                                CallManager.FromHeadsetRedial();
                                break;
                            case ButtonId.RejectCall:
                                CallManager.FromHeadsetRejectCall();
                                break;
                            case ButtonId.Flash:
                                CallManager.FromHeadsetFlash();
                                break;
                            case ButtonId.FireAlarm:
                                CallManager.FromHeadsetFireAlarm();
                                break;

                            // Each phone key forwards its character with the button value,
                            // defaulting to true.
                            case ButtonId.PhoneKey0:
                                CallManager.FromHeadsetPhoneKeyNumber('0', args.Value ?? true);
                                break;
                            case ButtonId.PhoneKey1:
                                CallManager.FromHeadsetPhoneKeyNumber('1', args.Value ?? true);
                                break;
                            case ButtonId.PhoneKey2:
                                CallManager.FromHeadsetPhoneKeyNumber('2', args.Value ?? true);
                                break;
                            case ButtonId.PhoneKey3:
                                CallManager.FromHeadsetPhoneKeyNumber('3', args.Value ?? true);
                                break;
                            case ButtonId.PhoneKey4:
                                CallManager.FromHeadsetPhoneKeyNumber('4', args.Value ?? true);
                                break;
                            case ButtonId.PhoneKey5:
                                CallManager.FromHeadsetPhoneKeyNumber('5', args.Value ?? true);
                                break;
                            case ButtonId.PhoneKey6:
                                CallManager.FromHeadsetPhoneKeyNumber('6', args.Value ?? true);
                                break;
                            case ButtonId.PhoneKey7:
                                CallManager.FromHeadsetPhoneKeyNumber('7', args.Value ?? true);
                                break;
                            case ButtonId.PhoneKey8:
                                CallManager.FromHeadsetPhoneKeyNumber('8', args.Value ?? true);
                                break;
                            case ButtonId.PhoneKey9:
                                CallManager.FromHeadsetPhoneKeyNumber('9', args.Value ?? true);
                                break;
                            case ButtonId.PhoneKeyStar:
                                CallManager.FromHeadsetPhoneKeyNumber('*', args.Value ?? true);
                                break;
                            case ButtonId.PhoneKeyPound:
                                CallManager.FromHeadsetPhoneKeyNumber('#', args.Value ?? true);
                                break;
                            case ButtonId.SpeedDial:
                                // SpeedDial is sent as the '+' character with a fixed false value,
                                // whatever the device reported.
                                CallManager.FromHeadsetPhoneKeyNumber('+', false);
                                break;
                            case ButtonId.PhoneKeyClear:
                                CallManager.FromHeadsetPhoneKeyClear(args.Value ?? true);
                                break;

                            // Buttons not listed here still make the sender current but trigger no
                            // call action.
                            default:
                                break;
                        }
                    }
                    catch (Exception exception)
                    {
                        // Any exception from the reset or the call manager is logged with its full
                        // text and not rethrown, so the device's event source does not see it.
                        logger.Write("AVAYAONEXV3: HeadsetProvider.OnDeviceButtonInput - exception: " + exception);
                    }
                    return; // Ignore the rest of the handling
                }
                logger.Write("AVAYAONEXV3: HeadsetProvider.OnDeviceButtonInput - button event ignored");
            }
        }


        #endregion //Private methods

        #region IDispose implementation

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose internal members
        /// </summary>
        /// <param name="disposing">True, release all managed objects</param>
        public void Dispose(bool disposing)
        {
            // Stopping the service must be complete before disposing the static instance
            if (disposed) return;

            // The disposed flag is checked before the lock is taken, so a repeated call returns at
            // once; a call with disposing false only sets the flag.
            lock (deviceLock)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    ReSetEventHandlers();
                    // Every device except the current one is disposed in the loop, and the current
                    // one once afterwards even if it is not in the list; CallManager.Headset is
                    // left unchanged.
                    availableDevices.ForEach(d =>
                    {
                        if (!Equals(d, currentDevice))
                        {
                            d.Dispose();
                        }
                    });
                    availableDevices.Clear();
                    if (currentDevice != null)
                    {
                        currentDevice.Dispose();
                        currentDevice = null;
                    }
                }
                // Note disposing has been done.
                disposed = true;
            }
        }
        #endregion
    }
    #endregion
}
