/*
 * Keeps the list of attached headsets, picks one as the current device and hands it to
 * CallManager. It also forwards that device's state events to CallManager through a work queue.
 * DeviceAdded and DeviceRemoved change the list under deviceLock, and each prefers a device that
 * the softphone reports as active over the first in the list. Start resets the list and starts the
 * queue. Stop disposes the current device, tells CallManager there is no headset and stops the
 * queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ValmeRen;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace LyncIntegration.Integration
{
    class HeadsetProvider : IHeadsetProvider
    {
        public bool IsInFocus { get; set; }
        /// <summary>
        /// Devices created by DeviceAdded and not yet removed, in attach order; index 0 is the
        /// fallback choice.
        /// </summary>
        private readonly List<ITelephonyDevice> availableDevices;
        private ITelephonyDevice currentDevice;
        private readonly object deviceLock = new object();
        /// <summary>
        /// Started by Start and stopped by Stop; state-change work added in between runs here.
        /// </summary>
        private readonly IWorkQueue workQueue;

        public HeadsetProvider()
        {
            availableDevices = new List<ITelephonyDevice>();
            workQueue = new WorkQueue();
        }

        public void Start()
        {
            Logger.Write("LYNC HeadsetProvider started");
            // Starts with no device, so the first DeviceAdded picks afresh.
            currentDevice = null;
            availableDevices.Clear();
            workQueue.Start();
        }

        public void Stop()
        {
            Logger.Write("LYNC HeadsetProvider stopped");
            if (currentDevice != null)
            {
                currentDevice.Dispose();
                currentDevice = null;

                // CallManager with a null headset also cancels its pending presence retry.
                CallManager.Instance.SetHeadset(null);
            }
            workQueue.Stop();
            availableDevices.Clear();
        }

        public void DeviceAdded(CytaDor.DeviceApis.UsbDeviceInformation.UsbHidDeviceInfo deviceinfo)
        {
            lock (deviceLock)
            {
                ITelephonyDevice device = TelephonyDeviceFactory.CreateInstance(deviceinfo);
                if (device == null)
                {
                    // Thrown inside the lock; the lock statement releases deviceLock on the way
                    // out, and the list is left unchanged.
                    throw new Exception("Unable to create instance");
                }

                Logger.Write("LYNC Device attached: " + device.Name + ", device path: " +
                             device.UsbDevicePath);
                availableDevices.Add(device);

                // A new arrival can change which device is active, so the whole list is searched
                // again. If none is active, currentDevice keeps its earlier value, and only when
                // that was null does the first device become current.
                foreach (ITelephonyDevice newDevice in availableDevices)
                {
                    if (CallManager.Instance.IsActiveDevice(newDevice.Name))
                    {
                        currentDevice = newDevice;
                        break;
                    }
                }

                if (currentDevice == null)
                {
                    currentDevice = availableDevices[0];
                }

                if (currentDevice != null)
                {
                    Logger.Write(string.Format("LYNC Using device {0}, FW ver: {1}", currentDevice.Name,
                                               currentDevice.FirmwareVersion));
                }

                // Note: Do not Lock the device here since this would cause the busy light to turn on
                CallManager.Instance.SetHeadset(currentDevice);

                // Subscription runs asynchronously through BeginInvoke, so it reads currentDevice
                // whenever it runs, not necessarily the value set here.
                var asyncWork = new MethodInvoker(SetEventHandlers);
                asyncWork.BeginInvoke(null, null);

            }
        }

        public void DeviceRemoved(CytaDor.DeviceApis.UsbDeviceInformation.UsbHidDeviceInfo deviceinfo)
        {
            lock (deviceLock)
            {
                // Matched by device instance id; a removal for a device not in the list changes
                // nothing.
                ITelephonyDevice removedDevice = availableDevices.FirstOrDefault(device => device.DeviceInstanceId == deviceinfo.DeviceInstanceId.Value);
                if (removedDevice != null)
                {
                    Logger.Write("LYNC Device detached: " + removedDevice.Name + ", device path: " +
                                 removedDevice.UsbDevicePath);

                    availableDevices.Remove(removedDevice);
                    removedDevice.Dispose();

                    // Update busyLight state
                    CallManager.Instance.FromHeadsetLineBusyChanged(false);
                    // Reset so the search below picks only from the remaining devices; with none
                    // left, CallManager gets null.
                    currentDevice = null;

                    if (availableDevices.Count > 0)
                    {
                        foreach (ITelephonyDevice newDevice in availableDevices)
                        {
                            if (CallManager.Instance.IsActiveDevice(newDevice.Name))
                            {
                                currentDevice = newDevice;
                                break;
                            }
                        }
                        if (currentDevice == null)
                        {
                            currentDevice = availableDevices[0];
                        }

                        Logger.Write("Switch over to device " + currentDevice.ProductId);
                    }

                    CallManager.Instance.SetHeadset(currentDevice);
                    // Subscribes synchronously here, unlike DeviceAdded.
                    SetEventHandlers();
                    // Sent again after the new headset is set, so its line starts out as free.
                    CallManager.Instance.FromHeadsetLineBusyChanged(false);
                }
            }
        }

        /// <summary>
        /// Subscribes only the current device; other listed devices raise no events here.
        /// </summary>
        private void SetEventHandlers()
        {
            if (currentDevice != null)
            {
                Logger.Write("LYNC Setting state event handler for " + currentDevice.Name);
                currentDevice.StateChanged += OnDeviceStateEvent;
            }
            else
            {
                Logger.Write("LYNC SetEventHandlers(): currentDevice is null");
            }
        }

        /// <summary>
        /// Only LineBusy, IdleBusy and HeadsetJackConnected are forwarded; other states are
        /// dropped. The work is queued on workQueue instead of running inside the event handler.
        /// </summary>
        private void OnDeviceStateEvent(object sender, StateChangeEventArgs state)
        {
            var action = new Action(
                () =>
                {
                    if (state.State == StateId.LineBusy)
                    {
                        CallManager.Instance.FromHeadsetLineBusyChanged(state.Value);
                    }
                    else if (state.State == StateId.IdleBusy)
                    {
                        CallManager.Instance.FromHeadsetIdleBusyChanged(state.Value);
                    }
                    else if (state.State == StateId.HeadsetJackConnected)
                    {
                        CallManager.Instance.FromHeadsetJackConnected(state.Value);
                    }
                });

            workQueue.AddWork(action);
        }
    }
}
