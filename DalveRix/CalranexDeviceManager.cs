/*
 * Implements ISoftphone by forwarding hook, mute, redial and keypad commands to a COM object taken
 * from the running softphone process by its ProgID. If that lookup fails in the constructor, the
 * reference stays null and every command is silently dropped. Hook, mute and redial commands are
 * fired asynchronously, while keypad commands are made synchronously on the caller's thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;
using System.Windows.Forms;

namespace DalveRix {
    /// <summary>
    /// Calls to communicate with Calranex softphone
    /// </summary>
    [Synchronization]
    public class CalranexDeviceManager : ContextBoundObject, ISoftphone {
        //Calranex connection messages
        public const String NOTCONNECTED = "Make sure {0} is running and you are logged in";
        public const String CONNECTED = "Connected";
        public const String REPAIR_INSTALL = "You need to do an application repair on Fenlario Direct";

        private delegate void callbackMethod();

        private IHidDeviceManager hidDeviceManager;
        
        public CalranexDeviceManager() {
            //marshal into the Calranex application to look for a particular COM instance
            try {
                // Marshal.GetActiveObject looks the ProgID up in the running object table and
                // throws when no such object is registered, so the empty catch leaves
                // hidDeviceManager null.
                hidDeviceManager = (IHidDeviceManager) Marshal.GetActiveObject("DeviceManager.HidDeviceManager");
            }
            catch(Exception) {
            }
        }

        /// <summary>
        /// Set hookstate of Calranex Softphone
        /// </summary>
        public void SetHookSwitch(bool offHook) {
            if (offHook) {
                if (hidDeviceManager != null) {
                    CallThreaded(hidDeviceManager.HookSwitchUp);
                }
            }
            else {
                if (hidDeviceManager != null) {
                    CallThreaded(hidDeviceManager.HookSwitchDown);
                }
            }
        }

        /// <summary>
        /// Set mute state of Calranex Softphone
        /// </summary>
        public void SetMicrophoneMute(bool mute) {
            if (mute) {
                if (hidDeviceManager != null) {
                    CallThreaded(hidDeviceManager.MuteOn);
                }
            }
            else {
                if (hidDeviceManager != null) {
                    CallThreaded(hidDeviceManager.MuteOff);
                }
            }
        }

        /// <summary>
        /// Redial last number
        /// </summary>
        public void Redial() {
            if (hidDeviceManager != null) {
                CallThreaded(hidDeviceManager.ReDial);
            }
        }

        /// <summary>
        ///  Set Phonekey state of Calranex Softphone 
        /// </summary>
        public void SetPhoneKeyNumber(char key, bool keyPressed) {
            if (keyPressed) {
                if (hidDeviceManager != null) {
                    // The char is narrowed to its code unit, so '5' is sent as 53 and '#' as 35.
                    hidDeviceManager.DtmfKeyDown((byte) key);
                }
            }
            else {
                if (hidDeviceManager != null) {
                    hidDeviceManager.DtmfKeyUp((byte) key);
                }
            }
        }

        public void Dispose() {
            // Only drops the COM reference; afterwards every method above sees null and does
            // nothing.
            hidDeviceManager = null;
        }

        private void CallThreaded(callbackMethod cb) {
            MethodInvoker invoker = new MethodInvoker(cb.Invoke);
            // BeginInvoke runs the delegate on a thread-pool thread and returns at once, so the
            // caller, such as CallManager, is not blocked by the COM call; no result is collected
            // afterwards.
            invoker.BeginInvoke(null, null);
        }
    }
}
