using System;
using ValmeRen;

namespace DalveRix {
    /// <summary>
    /// Manages incomming/outgoing calls to/from Calranex IP Communicator and GN/Fenlario Headset
    /// </summary>
    public class CallManager {
        /// <summary>
        /// Set only when the softphone reports speaker mode while the headset is on hook and the
        /// lock was just taken; a later softphone on-hook then re-asserts off-hook on both sides
        /// instead of ending the call.
        /// </summary>
        private bool outgoingCallDetected;
        /// <summary>
        /// True while this driver holds the headset lock; most handlers ignore hang-up, mute and
        /// softphone on-hook while it is false, so it is the gate for every call-ending path.
        /// </summary>
        private bool lockObtained;
        /// <summary>
        /// Set by the reject button after asking the softphone to go off hook; the softphone's
        /// off-hook echo is then answered with an on-hook, so the call is picked up and dropped.
        /// </summary>
        private bool rejectCallPending;
        /// <summary>
        /// Set by any digit key and cleared by every softphone hook event; flash with this set and
        /// no lock starts a clear of the entered digits.
        /// </summary>
        private bool enteringPhoneKeys;
        /// <summary>
        /// Set when flash clears entered digits; the next softphone hook event puts the softphone
        /// back on hook instead of being mirrored to the headset.
        /// </summary>
        private bool clearingPhoneKeys;

        private ITelephonyDevice headset;
        private ISoftphone softphone;

        private static readonly CallManager instance = new CallManager();
        
        /// <summary>
        /// Singleton Pattern for access of instance
        /// </summary>
        public static CallManager Instance {
            get { return instance; }
        }

        /// <summary>
        /// Private constructor for singleton
        /// </summary>
        private CallManager() {
            // Flags start false so no handler acts on a lock it never took.
            ResetState();
        }

        /// <summary>
        /// Set the softphone
        /// </summary>
        public void SetSoftphone(ISoftphone softphone) {
            this.softphone = softphone;
        }

        /// <summary>
        /// Set the current headset
        /// </summary>
        public void SetHeadset(ITelephonyDevice headset) {
            this.headset = headset;
            // A new or removed headset never carries the old lock, so all call flags are dropped
            // with it.
            ResetState();
        }

        // Called None-COM context
        public void FromHeadsetMicrophoneMute() {
            if (!lockObtained) {
                return;
            }
            if (softphone != null) {
                // Sends the opposite of the headset's current mute state, so the press toggles the
                // softphone.
                softphone.SetMicrophoneMute(!headset.IsMicrophoneMuted);
            }
        }

        // Called None-COM context
        public void FromHeadsetHookSwitch(bool offHook) {
            if (headset == null || softphone == null) {
                return;
            }
            if (offHook) {
                // Taking the lock here covers both answering a ringing call and starting a new
                // one; without the lock the headset stays off hook and nothing is sent to the
                // softphone.
                if (CallStart()) { //incoming or outgoing call
                    // Set softphone in Offhook mode and make sure headset is off hook (we risk that the above call changes headset state)
                    softphone.SetHookSwitch(true);
                    try {
                        headset.SetHookState(true);
                    }
                    catch (Exception) {
                        // Hide error
                    }
                }
                // Phone was picked up but no call in progress. Simply stay off hook without ringing (ui not shown in softphone)
            }
            else {
                // Hang-up without the lock belongs to another application, so the softphone is
                // left alone.
                if (!lockObtained) {
                    return;
                }
                // Hang up
                softphone.SetHookSwitch(false);
                // Ignore errors in headset
                try {
                    headset.SetHookState(false);
                }
                catch (Exception) {
                    // Hide error
                }
                // Runs after both sides are on hook; CallEnd keeps the lock while the headset
                // still rings.
                CallEnd(); //hang up
            }
        }

        // Called None-COM context
        public void FromHeadsetRedial() {
            // Takes the lock before the null check, so a redial with no softphone can still leave
            // the headset locked.
            if (!CallStart()) { // get lock
                return;
            }
            if (headset == null || softphone == null) {
                return;
            }
            // Only lifts the hook if needed, so redial from an active call does not toggle it.
            if (!headset.IsOffHook) {
                try {
                    headset.SetHookState(true);
                }
                catch (Exception) {
                    // Hide error
                }
                softphone.SetHookSwitch(true);
            }
            softphone.Redial();
        }

        // Called None-COM context
        public void FromHeadsetRejectCall() {
            if (headset == null || softphone == null) {
                return;
            }
            softphone.SetHookSwitch(true);
            // The flag is read in FromSoftphoneHookSwitch when the softphone reports off hook,
            // which then puts it back on hook.
            rejectCallPending = true;
        }

        // Called None-COM context
        public void FromHeadsetFlash() {
            if (headset == null || softphone == null) {
                return;
            }
            if (lockObtained) {
                try {
                    // Hold, hook down, hook up, unhold makes the headset emit a flash while the
                    // call stays open; the hold brackets keep the hook toggle from ending it.
                    headset.SetCallOnHold(true);
                    headset.SetHookState(false);
                    headset.SetHookState(true);
                    headset.SetCallOnHold(false);
                }
                catch (Exception) {
                    // Hide error
                }
            }
            else if (enteringPhoneKeys) {
                enteringPhoneKeys = false;
                clearingPhoneKeys = true;
                softphone.SetHookSwitch(true);
            }
            // else do nothing
        }

        // Called None-COM context
        public void FromHeadsetFireAlarm() {
        }

        // Called None-COM context
        public void FromHeadsetPhoneKeyNumber(char key, bool keyPressed) {
            if (headset == null || softphone == null) {
                return;
            }
            // clear before entering first button
            enteringPhoneKeys = true;
            // A new digit cancels any pending clear started by flash.
            clearingPhoneKeys = false;
            softphone.SetPhoneKeyNumber(key, keyPressed);
        }
        
        // Called By None-COM, interacts with COM (None-COM context?),
        public void FromSoftphoneHookSwitch(bool offHook) {
            if (headset == null || softphone == null) {
                return;
            }
            // Any hook change from the softphone ends digit entry.
            enteringPhoneKeys = false;
            // These two branches consume the echo of a hook change this class requested, so it
            // must not be mirrored to the headset.
            if (rejectCallPending) {
                rejectCallPending = false;
                softphone.SetHookSwitch(false);
            }
            else if (clearingPhoneKeys) {
                clearingPhoneKeys = false;
                softphone.SetHookSwitch(false);
            }
            else if (offHook) {
                // Handle callback from cipc to ensure offhook even if the call was initiated from dev control app (or other call on one of the lines)
                if (lockObtained) {
                    try {
                        headset.SetHookState(true);
                    }
                    catch (Exception) {
                        // Hide error
                    }
                }
            }
            else {
                if (!lockObtained) {
                    return;
                }
                // The on-hook that follows speaker-mode dialling is treated as the start of an
                // outgoing call: both sides are forced off hook and the flag is consumed.
                if (outgoingCallDetected) {
                    //when set off hook during dialing stage (not pickup handset), we detect out going call and handling is special
                    outgoingCallDetected = false;
                    try {
                        headset.SetHookState(true);
                    }
                    catch (Exception) {
                        // Hide error
                    }
                    softphone.SetHookSwitch(true);
                }
                else {
                    try {
                        headset.SetHookState(false);
                    }
                    catch (Exception) {
                        // Hide error
                    }
                    CallEnd();
                }
            }
        }

        // Called By None-COM, interacts with COM (None-COM context?),
        public void FromSoftphoneMicrophoneMute(bool mute) {
            if (headset != null && lockObtained) {
                try {
                    headset.SetMicrophoneMuted(mute);
                }
                catch (Exception) {
                    // Hide error
                }
            }
        }

        // Called By None-COM, interacts with COM (None-COM context?),
        public void FromSoftphoneRinger(bool ring) { 
            if (headset == null) {
                return;
            }
            if (ring) {
                // Ringing only shows on the headset when the lock can be taken; another
                // application holding it keeps the headset silent.
                if (CallStart()) { // if invite
                    try {
                        // set device ringing state
                        headset.SetRinger(true);
                    }
                    catch (Exception) {
                        // Hide error
                    }
                }
            }
            else {
                if (lockObtained) {
                    // Stop ringing
                    try {
                        headset.SetRinger(false);
                    }
                    catch (Exception) {
                        // Hide error
                    }
                    // No other device off hook. End current call and unlock device.
                    if (!headset.IsOffHook) {
                        // Only end the call when the user did not answer on the headset; otherwise
                        // the call goes on with the lock held.
                        CallEnd();
                    }
                }
                else if (headset.IsRinging) {
                    // Stop ringing
                    try {
                        headset.SetRinger(false);
                    }
                    catch (Exception) {
                        // Hide error
                    }
                }
            }
        }

        // Called By None-COM, interacts with COM (None-COM context?),
        public void FromSoftphoneSetSpeakerMode(bool speakerOn) {
            if (headset != null) {
                if (speakerOn) {
                    if (!headset.IsOffHook) {
                        // An off-hook headset is already in a call, so speaker mode is only read
                        // as an outgoing call when on hook.
                        if (CallStart()) {
                            //if get lock, assuming making outgoing call because softphone in speaker mode
                            outgoingCallDetected = true; 
                            return;
                        }
                    }
                }
            }
        }

        // Called By None-COM, interacts with COM (None-COM context?),
        public void FromSoftphoneMessageWaiting(bool messageWaiting) {
            if (headset == null) {
                return;
            }
            try {
                headset.SetMessageWaiting(messageWaiting);
            }
            catch (Exception) {
                // Hide error
            }
        }

        /// <summary>
        /// State for resetting its state after a headset is removed or inserted, or   application cleared-up
        /// </summary>
        private void ResetState() {
            outgoingCallDetected = false;
            lockObtained = false;
            rejectCallPending = false;
            enteringPhoneKeys = false;
            clearingPhoneKeys = false;
        }

        /// <summary>
        /// Lock device and enter call
        /// </summary>
        private bool CallStart() {
            if (headset != null) {
                try {
                    // A failing Lock leaves lockObtained as it was, so an earlier lock is reported
                    // again.
                    lockObtained = headset.Lock();
                }
                catch (Exception) {
                    // ignore exception
                }
            }
            // Returns true also when the lock was already held, so repeat calls are harmless.
            return lockObtained;
        }

        /// <summary>
        /// End current call and unlock device
        /// </summary>
        private void CallEnd() {
            // Mute is cleared before unlocking so the next call does not start muted.
            if (headset != null && lockObtained) {
                // unmute at end of call
                headset.SetMicrophoneMuted(false);
                // Ensure device is not ringing
                if (!headset.IsRinging) {
                    // While the headset still rings the lock is kept, and a later ringer-off ends
                    // the call.
                    headset.Unlock();
                    lockObtained = false;
                }
            }
            // Cleared even when the lock stays held, so a stale outgoing flag cannot survive a
            // call end.
            outgoingCallDetected = false;
        }
    }
}
