/*
 * COM-registered driver class through which the softphone reports its state. InitDevice builds the
 * shared info manager, the HeadsetProvider and the softphone command sender, and wires them into
 * the CallManager singleton. StartDevice begins headset selection, and StopDevice tears everything
 * down. Each Set* method forwards one softphone state change to CallManager and swallows any
 * exception so none crosses the COM boundary. The calls are expected in the order InitDevice,
 * StartDevice, StopDevice, and the null checks skip any object that initialization did not create.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;
using Microsoft.Win32;
using SharedSoftphoneInfo;

namespace DalveRix {
    /// <summary>
    /// Interface of Calranex driver for Fenlario headsets
    /// </summary>
    [ProgId("DalveRix.IHidHandsetImplementation")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("25B009BB-C77A-4988-908F-70CF7D77B166")]
    [Synchronization]
    public class JalteRiaHandset : ContextBoundObject, IHidHandset {
        /// <summary>
        /// Fixed identifier this driver registers under with the shared softphone info manager.
        /// </summary>
        private readonly Guid cipcGuid;
        private CallManager callManager;
        private CalranexDeviceManager calranexDeviceManager;
        private HeadsetProvider headsetProvider;
        private SharedSoftphoneInfoManager sharedSoftphoneInfoManager;

        public JalteRiaHandset() {
            cipcGuid = new Guid("FF49F8A5-D384-4E8B-AD19-F0957488B567");
        }


        /// <summary>
        /// Driver initialization
        /// </summary>
        public void InitDevice() {
            try {
                // The shared manager is created first because HeadsetProvider takes it in its
                // constructor. An exception anywhere here leaves the later fields null, so the
                // Set* methods then throw and swallow a null reference.
                sharedSoftphoneInfoManager = new SharedSoftphoneInfoManager();
                sharedSoftphoneInfoManager.RegisterClient(cipcGuid);
                sharedSoftphoneInfoManager.SoftphoneName = "Calranex IP Communicator";
                sharedSoftphoneInfoManager.IsSoftphoneConnected = true;
                sharedSoftphoneInfoManager.SharedInfoUpdated += SharedInfoUpdated;
                SharedInfoUpdated(null, null);

                callManager = CallManager.Instance;
                headsetProvider = new HeadsetProvider(sharedSoftphoneInfoManager);
                calranexDeviceManager = new CalranexDeviceManager();
                // CallManager sends hook, mute, redial and keypad commands back through this
                // object.
                callManager.SetSoftphone(calranexDeviceManager);
            }
                //try to catch all exceptions and remove, but note this method calls required for driver
            catch (Exception) {
            }
        }

        public void StartDevice() {
            if (headsetProvider != null) {
                headsetProvider.Start();
            }
            if (sharedSoftphoneInfoManager != null) {
                // Readiness is signalled only after headset selection has been scheduled.
                sharedSoftphoneInfoManager.IsSoftphoneReady = true;
            }
        }

        public void StopDevice() {
            try {
                if (sharedSoftphoneInfoManager != null) {
                    sharedSoftphoneInfoManager.IsSoftphoneReady = false;
                    // Teardown order: the shared manager is retired first, then the headset is
                    // released, then the softphone link is dropped.
                    sharedSoftphoneInfoManager.UnregisterClient();
                    sharedSoftphoneInfoManager.SharedInfoUpdated -= SharedInfoUpdated;
                    sharedSoftphoneInfoManager.Dispose();
                    sharedSoftphoneInfoManager = null;
                }
                if (headsetProvider != null) {
                    // Stop releases the active device and clears CallManager's headset before
                    // Dispose frees the scanner and the timer.
                    headsetProvider.Stop();
                    headsetProvider.Dispose();
                    headsetProvider = null;
                }

                if (calranexDeviceManager != null) {
                    // CallManager still refers to this instance as its softphone, but after
                    // Dispose its commands do nothing.
                    calranexDeviceManager.Dispose();
                    calranexDeviceManager = null;
                }
            }
            catch (Exception) {
            }
        }

        public void SetDeviceOnHookOff() {
            try {
                // false means on hook: CallManager hangs up, finishes a pending reject or keypad
                // clear, or takes the line off hook again after a detected outgoing call.
                callManager.FromSoftphoneHookSwitch(false);
            }
            catch (Exception) {
            }
        }

        public void SetDeviceOffHook() {
            try {
                callManager.FromSoftphoneHookSwitch(true);
            }
            catch (Exception) {
            }
        }

        public void SetMuteOn() {
            try {
                callManager.FromSoftphoneMicrophoneMute(true);
            }
            catch (Exception) {
            }
        }

        public void SetMuteOff() {
            try {
                callManager.FromSoftphoneMicrophoneMute(false);
            }
            catch (Exception) {
            }
        }

        public void SetRingerOn() {
            try {
                callManager.FromSoftphoneRinger(true);
            }
            catch (Exception) {
            }
        }

        public void SetRingerOff() {
            try {
                callManager.FromSoftphoneRinger(false);
            }
            catch (Exception) {
            }
        }

        public void SetSpeakerOn() {
            try {
                callManager.FromSoftphoneSetSpeakerMode(true);
            }
            catch (Exception) {
            }
        }

        public void SetSpeakerOff() {
            try {
                // CallManager acts only when speaker mode turns on, so this call changes nothing.
                callManager.FromSoftphoneSetSpeakerMode(false);
            }
            catch (Exception) {
            }
        }

        public void SetMsgWaitOn() {
            try {
                callManager.FromSoftphoneMessageWaiting(true);
            }
            catch (Exception) {
            }
        }

        public void SetMsgWaitOff() {
            try {
                callManager.FromSoftphoneMessageWaiting(false);
            }
            catch (Exception) {
            }
        }

		// Callback called from SharedSoftphone SDK (not from this C# context?)
        private void SharedInfoUpdated(object sender, EventArgs e) {
            // The focus flag copied here is what OnButtonInput uses to decide whether to ignore
            // headset presses.
            if (headsetProvider != null && sharedSoftphoneInfoManager != null) {
                headsetProvider.IsInFocus = sharedSoftphoneInfoManager.IsInFocus;
            }
        }
    }
}
