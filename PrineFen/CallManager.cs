using System;
using System.Collections;
using ValmeRen;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Runtime.Remoting.Contexts;
using System.Threading;

namespace PrineFen
{
    class Call
    {
        public int conferenceId;
        public bool onRemotehold;
        public string calledParty;
        public string partnerDisplayName;

        /// <summary>
        /// These static lists are shared by all calls and are touched from headset callbacks,
        /// softphone callbacks and timer callbacks; callers serialize access through CallManager
        /// rather than here.
        /// </summary>
        private static ArrayList allCalls = new ArrayList();
        private static ArrayList onHoldCalls = new ArrayList();
        /// <summary>
        /// Counts live Call objects; it rises in the constructor and falls in DeleteCall, so
        /// calling DeleteCall twice on one call makes it lower than allCalls.Count.
        /// </summary>
        private static int numberOfCalls = 0;

        private string callId;
        private CallState callState;
        private CallType callType;

        public Call(string callId, CallState callState, CallType callType)
        {
            this.callId = callId;
            this.callState = callState;
            this.callType = callType;
            // A conferenceId of zero means the call is not part of a conference; IsConferenceCall
            // relies on this.
            conferenceId = 0;
            onRemotehold = false;
            calledParty = "";
            partnerDisplayName = "";
            numberOfCalls++;
            allCalls.Add(this);
            // A call created directly in OnLocalHold must enter onHoldCalls here, because
            // SetCallState only adds on a transition into that state.
            if (callState == CallState.OnLocalHold)
                onHoldCalls.Add(this);
        }
        public string CallId
        {
            get { return callId; }
        }
        public static int NumberOfCalls()
        {
            return numberOfCalls;
        }
        public static ArrayList GetAllCalls()
        {
            // A copy is returned so callers can end or delete calls while iterating without
            // changing the list they loop over.
            return (ArrayList)allCalls.Clone();
        }
        /// <summary>
        /// Passing zero returns every call that is not in a conference, so callers only use this
        /// with a nonzero conferenceId.
        /// </summary>
        public static ArrayList GetConferenceCalls(int conferenceID)
        {
            ArrayList  conferenceCalls = new ArrayList();
            foreach (Call call in allCalls)
            {
                if (call.conferenceId == conferenceID)
                    conferenceCalls.Add(call);
            }
            return conferenceCalls;
        }
        /// <summary>
        /// Returns the oldest call still on local hold, since calls are appended when they enter
        /// that state; null when none are held.
        /// </summary>
        public static Call GetNextOnHoldCall()
        {
            if (onHoldCalls.Count == 0)
                return null;
            return (Call)onHoldCalls[0];
        }
        /// <summary>
        /// Returns the first match in creation order; duplicate ids are prevented by callers
        /// checking FindCall before creating a Call.
        /// </summary>
        public static Call FindCall(string callId)
        {
            foreach (Call call in allCalls)
            {                
                if (call.callId == callId)
                    return call;
            }
            return null;
        }
        /// <summary>
        /// Returns the first call in the given state in creation order, so with several ringing
        /// calls the earliest one is answered or rejected first.
        /// </summary>
        public static Call FindCall(CallState callState)
        {
            foreach (Call call in allCalls)
            {
                if (call.callState == callState)
                    return call;
            }
            return null;
        }
        /// <summary>
        /// Removes the call from both registries; the object stays usable by callers but is no
        /// longer found by any lookup.
        /// </summary>
        public void DeleteCall()
        {
            numberOfCalls--;
            if (callState == CallState.OnLocalHold)
                onHoldCalls.Remove(this);
            allCalls.Remove(this);
        }
        public CallState GetCallState()
        {
            return callState;
        }
        public CallType GetCallType()
        {
            return callType;
        }
        public bool IsConferenceCall()
        {
            return conferenceId != 0;
        }
        /// <summary>
        /// Keeps onHoldCalls in step with the state: it is added only when entering OnLocalHold and
        /// removed only when leaving it, so setting the same state twice neither duplicates nor
        /// drops it.
        /// </summary>
        public void SetCallState(CallState newCallState)
        {
            if (callState != CallState.OnLocalHold && newCallState == CallState.OnLocalHold)
                onHoldCalls.Add(this);
            if (callState == CallState.OnLocalHold && newCallState != CallState.OnLocalHold)
                onHoldCalls.Remove(this);
            callState = newCallState;
        }
        public override string ToString()
        {
            return string.Format("Id: {0}, type: {1}, state: {2}, calledParty: {3}", callId, callType, callState, calledParty);
        }
    }

    /// <summary>
    /// This is a singleton class
    /// The class handles communication between the headset and the softphone
    /// The class does not support calls to one client thread interleaved with callbacks to another client thread. 
    /// The attribute: System.Runtime.Remoting.Contexts.Synchronization prevents this. 
    /// Without this attribute, there could be incorrect behavior or race conditions
    /// Do not remove this attribute without total understanding of the implications.
    /// </summary>
    [Synchronization]
    class CallManager : ContextBoundObject
    {
        /// <summary>
        /// Delay before the headset is put on-hook after the last call ends, so a quick
        /// on-hook/off-hook pair from removing and replacing the headset cancels out.
        /// </summary>
        private const int ON_HOOK_DELAY_MS = 400;
        /// <summary>
        /// How long after an on-hook from the headset a following off-hook is still treated as part
        /// of the same physical action.
        /// </summary>
        private const int OFF_HOOK_EVENT_TIMEOUT_MS = 200;
        private ITelephonyDevice headset;
        private ISoftphone softphone;
        private bool redialPending;
        /// <summary>
        /// True only between an on-hook with a call in progress and either a following off-hook or
        /// OffHookEventWindowExpired; while true, FromSoftphoneCallEnded defers the on-hook to
        /// onHookTimer.
        /// </summary>
        private bool offHookEventWindowOpen;
        private bool muted; 
        private string redialNumber;
        /// <summary>
        /// Digits typed on the headset keypad while no call is in progress; dialed on off-hook and
        /// cleared whenever a call connects, on hook changes and on flash.
        /// </summary>
        private string currentPhoneKeys = "";
        private readonly Timer onHookTimer;
        private readonly Timer offHookEventWindowTimer;
        /// <summary>
        /// Softphone callbacks take this lock; headset callbacks and timer callbacks do not and
        /// rely on the Synchronization context instead.
        /// </summary>
        private readonly object deviceLock = new object();
        
        // Implementation of a singleton pattern - see http://msdn.microsoft.com/en-us/library/ff650316.aspx for details.
        private static readonly CallManager instance = new CallManager();

        private CallManager()
        {
            muted = false;

            // This timer sets the headset on-hook after a short delay to avoid situations 
            // where the headset would turn off and then back on again immediately (for example when putting on or removing the headset quickly).
            // When the user takes off the headset, the headset sends an off-hook as soon as it detects that it is no longer on someones head.
            // The user will sometimes place the headset back on quickly and the headset will return an off-hook again. This timer will avoid turning the headset on from
            // the PC-application side in situations like this.
            onHookTimer = new Timer(new TimerCallback(SetOnHookDelayed), null, Timeout.Infinite, Timeout.Infinite);

            // When a call is ended due to the user physically removing the headset we start a timer 
            // This call is used to ignore hook events (off and on) which can occur when the headset is put into (and removed from) the charging stand.
            offHookEventWindowTimer = new Timer(new TimerCallback(OffHookEventWindowExpired), null, Timeout.Infinite, Timeout.Infinite);
        }
        
        public static CallManager Instance
        {
            get { return instance; }
        }
        
        /// <summary>
        /// Passing null means the softphone is gone, so every known call is ended locally to bring
        /// the headset back to idle.
        /// </summary>
        public void SetSoftphone(ISoftphone softphone)
        {
            this.softphone = softphone;
            
            // Delete all calls and set hook switch off when we get disconnected. 
            // When we loose the connection to the Softphone - we have no calls - since there is no softphone :-)
            if (softphone == null)
            {
                // GetAllCalls returns a copy, which is required because FromSoftphoneCallEnded
                // removes each call from allCalls during this loop.
                foreach (Call call in Call.GetAllCalls())
                {
                    FromSoftphoneCallEnded(call.CallId);
                }
            }
        }

        /// <summary>
        /// Rebuilds the headset indicators from the current call list, so a headset plugged in
        /// mid-call shows the same hook, hold and ringer state as the softphone.
        /// </summary>
        public void SetHeadset(ITelephonyDevice headset)
        {
            this.headset = headset;

            // when the headset is unplugged or plugged in - discard all pending redials
            redialPending = false;
            if (headset != null)
            {
                Call holdCall = Call.FindCall(CallState.OnLocalHold);
                bool callActive = AnyCallsActive();
                if (callActive || holdCall != null)
                {
                    // The hook is set off first so that, with no active call, clearing it again
                    // after SetCallOnHold leaves the headset showing only the held call.
                    if (headset.Lock())
                    {
                        // set hook switch off
                        headset.SetHookState(true);
                        // set call on hold
                        if (headset.IsCallOnHoldSupported && holdCall != null)
                        {
                            headset.SetCallOnHold(true);
                            // unset hook switch
                            if (!callActive)
                                headset.SetHookState(false);
                        }                     
                    }
                }
                else
                {
                    // Only reached when nothing is active or held, so a ringing call is announced
                    // only on an otherwise idle headset.
                    Call incomingRingCall = Call.FindCall(CallState.IncomingRing);
                    if (incomingRingCall != null && headset.Lock())
                    {
                        // set ringer on
                        headset.SetRinger(true);
                        if (headset.IsCallerIdSupported && incomingRingCall.partnerDisplayName != "")
                            headset.SetCallerId(incomingRingCall.partnerDisplayName);
                    }
                }
            } else {
                // delete keystrokes
                currentPhoneKeys = "";
            }
        }

        public bool IsSoftphoneAvailable()
        {
            return (softphone != null);
        }

        public void FromHeadsetMicrophoneMute()
        {
            try {
                Logger.Write("MELTAFENBRIA FromHeadsetMicrophoneMute");

                // headset is dereferenced without a null check, so this handler assumes a headset
                // is attached whenever the softphone is.
                if (softphone == null)
                    return;
                if (!headset.IsLocked)
                    return;

                // The mute state is toggled locally and pushed to the softphone;
                // FromSoftphoneMicrophoneMute later overwrites muted with the softphone's value.
                muted = !muted;
                softphone.SetMicrophoneMute(muted);
            } catch (Exception ex) {
                Logger.Write("MELTAFENBRIA FromHeadsetMicrophoneMute exception:" + ex.Message);
            }
        }

        public void FromHeadsetHookSwitch(bool offHook)
        {
            try {
                Logger.Write(string.Format("MELTAFENBRIA FromHeadsetHookSwitch - offHook: {0} headset: {1} softphone: {2}", offHook, headset != null ? headset.Name : "NULL", (softphone != null ? "NOT NULL" : "NULL")));

                // Reset the delay timer for setting the headset on-hook which may have been started earlier. See explanation in the constructor for detailed explanation of what is going on.
                onHookTimer.Change(Timeout.Infinite, Timeout.Infinite);
                if (offHook)
                {
                    //Found an off hook. Since this can be the end of an action that triggered the off-hook event window, we close that window if it is open
                    offHookEventWindowOpen = false;
                    Call callToAccept = Call.FindCall(CallState.IncomingRing);
                    Call activeCall = Call.FindCall(CallState.InProgress);
                    // A ringing call is answered by going off-hook only when no other call is in
                    // progress; otherwise the off-hook just focuses the softphone and dials any
                    // typed digits.
                    if (callToAccept != null && activeCall == null)
                    {
                        softphone.AcceptCall(callToAccept.CallId);
                        callToAccept.SetCallState(CallState.IncomingRingInProgressPending);
                    }
                    else
                    {
                        // Locking and immediately unlocking only checks that the device can be
                        // taken; if another application holds it, the off-hook is ignored.
                        if (!headset.IsLocked)
                        {
                            // lock device
                            if (!headset.Lock())
                                return;
                            headset.Unlock();
                        }

                        softphone.BringInFocus();

                        if (currentPhoneKeys != "")
                        {
                            // save current keystrokes for redial
                            currentPhoneKeys = SpeedDialCleanup();
                            redialNumber = currentPhoneKeys;

                            // Start the dial
                            softphone.Dial(currentPhoneKeys);
                        }
                    }
                }
                else
                {
                    // Calculated before the loop, because the loop moves in-progress calls to
                    // FinishPending and the check would otherwise always be false.
                    bool inProgress = Call.FindCall(CallState.InProgress) != null;
                    currentPhoneKeys = "";
                    foreach (Call call in Call.GetAllCalls())
                    {
                        // On-hook ends every call except ringing and held ones; those are left for
                        // the user to answer or resume.
                        if (call.GetCallState() != CallState.IncomingRing && call.GetCallState() != CallState.OnLocalHold)
                        {
                            softphone.EndCall(call.CallId);
                            call.SetCallState(CallState.FinishPending);
                        }
                        //We only want to potentially filter on-hook events on calls that are ongoing. 
                        else if(inProgress)
                        {
                            Logger.Write("MELTAFENBRIA Opening off-hook event window");
                            offHookEventWindowOpen = true;
                            offHookEventWindowTimer.Change(OFF_HOOK_EVENT_TIMEOUT_MS, Timeout.Infinite);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("MELTAFENBRIA FromHeadsetHookSwitch exception." + ex.Message);
            }
        }

        public void FromHeadsetRedial()
        {
            try {
                Logger.Write("MELTAFENBRIA FromHeadsetRedial");

                if (softphone == null)
                    return;
                if (!headset.IsLocked) {
                    if (!headset.Lock())
                        return;
                    headset.Unlock();
                }
                softphone.ReDial(redialNumber);
            } catch (Exception ex) {
                Logger.Write("MELTAFENBRIA FromHeadsetRedial exception:" + ex.Message);
            }
        }
        
        public void FromHeadsetRejectCall()
        {
            try {
                Logger.Write("MELTAFENBRIA FromHeadsetRejectCall");
                Call incomingRingCall = Call.FindCall(CallState.IncomingRing);
                // With a ringing call the reject button declines it; otherwise the same button
                // ends every held call.
                if (incomingRingCall != null && headset.IsLocked)
                {
                    softphone.RejectCall(incomingRingCall.CallId);
                } else {
                    foreach (Call call in Call.GetAllCalls()) 
                    {
                        if (call.GetCallState() == CallState.OnLocalHold)
                        {
                            softphone.EndCall(call.CallId);
                            call.SetCallState(CallState.FinishPending);
                        }
                    }
                }
            } catch (Exception ex) {
                Logger.Write("MELTAFENBRIA FromHeadsetRejectCall exception:" + ex.Message);
            }
        }
        
        public void FromHeadsetFlash()
        {
            Logger.Write("MELTAFENBRIA FromHeadsetFlash");
            // The active, ringing and held calls are captured before any state changes below, so
            // the branches act on the situation as it was when flash was pressed.
            Call activeCall = Call.FindCall(CallState.InProgress);
            Call incomingRingCall = Call.FindCall(CallState.IncomingRing);
            Call OnHoldCall = Call.GetNextOnHoldCall();
            try {
                currentPhoneKeys = "";
                // A call held by the remote party is not put on local hold, but a ringing call or
                // held call is still answered or resumed.
                if (activeCall != null && !activeCall.onRemotehold)
                {
                    if (!activeCall.IsConferenceCall())
                    {
                        softphone.SetCallOnHold(activeCall.CallId);
                        activeCall.SetCallState(CallState.OnHoldPending);
                    }
                    else
                    {
                        // All calls of a conference are held together so the conference stays
                        // consistent on the softphone.
                        foreach (Call call in Call.GetConferenceCalls(activeCall.conferenceId))
                        {
                            softphone.SetCallOnHold(call.CallId);
                            call.SetCallState(CallState.OnHoldPending);
                        }
                    }
                }
                // Answering a ringing call takes priority over resuming a held one; both happen
                // after the active call was put on hold.
                if (incomingRingCall != null)
                {
                    softphone.AcceptCall(incomingRingCall.CallId);
                    incomingRingCall.SetCallState(CallState.IncomingRingInProgressPending);
                }
                else if (OnHoldCall != null)
                {
                    if (!OnHoldCall.IsConferenceCall())
                    {
                        softphone.ResumeHeldCall(OnHoldCall.CallId);
                        OnHoldCall.SetCallState(CallState.InProgressPending);
                    }
                    else
                    {
                        foreach (Call call in Call.GetConferenceCalls(OnHoldCall.conferenceId))
                        {
                            softphone.ResumeHeldCall(call.CallId);
                            call.SetCallState(CallState.InProgressPending);
                        }
                    }
                }
            } catch (Exception ex) {
                Logger.Write("MELTAFENBRIA FromHeadsetFlash exception:" + ex.Message);
            }
        }

        public void FromHeadsetPhoneKeyNumber(char key, bool keyPressed)
        {
            try {
                // Keys act on release; during a call each digit is sent immediately as a tone and
                // not kept for dialing.
                if (!keyPressed)
                {
                    currentPhoneKeys += key;
                    if (Call.FindCall(CallState.InProgress) != null) {
                        softphone.SetPhoneKeyNumber(key);
                        currentPhoneKeys = "";
                    }
                }
            } catch (Exception ex) {
                Logger.Write("MELTAFENBRIA FromHeadsetPhoneKeyNumber exception" + ex.Message);
            }
        }

        public void FromHeadsetPhoneKeyClear(bool keyPressed)
        {
            // Clear removes only the last typed digit, for example "1234" becomes "123"; with no
            // digits it does nothing.
            if (!keyPressed && currentPhoneKeys.Length > 0)
            {
                string newPhoneKeys = "";
                for (int i = 0; i < currentPhoneKeys.Length - 1; i++)
                {
                    newPhoneKeys += currentPhoneKeys[i];
                }
                currentPhoneKeys = newPhoneKeys;
            }
        }

        public void FromSoftphoneMicrophoneMute(bool mute)
        {
            lock (deviceLock) {
                try {
                    muted = mute;
                    // The headset mute indicator is only driven while a call exists and the device
                    // is locked; otherwise only the local state is updated.
                    if (Call.NumberOfCalls() != 0 && headset != null && headset.IsLocked)
                        headset.SetMicrophoneMuted(mute);
                } catch (Exception ex) {
                    Logger.Write("MELTAFENBRIA FromSoftphoneMicrophoneMute exception: " + ex.Message);
                }
            }
        }

        public void FromSoftphoneOutgoingCall(string callId, string calledNumber)
        {
            lock (deviceLock) {
                Logger.Write("MELTAFENBRIA FromSoftphoneOutgoingCall- CallId:" + callId);
                try {
                    // The redial number is stored even when no headset is attached, so a later
                    // redial from the headset still uses it.
                    redialNumber = calledNumber;
                    if (headset == null)
                        return;
                    // Duplicate notifications for a known call are ignored so the registry never
                    // holds two calls with one id.
                    if (Call.FindCall(callId) != null)
                        return;

                    // If the user attempts to call while the headset is "hanging up" - stop the hook-house-keeping 
                    // Attempts to do this sometimes results in a softphone exception "Unspecified Error"
                    onHookTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    if (!headset.Lock())
                        return;

                    new Call(callId, CallState.OutgoingRing, CallType.OutgoingCall);
                    headset.SetHookState(true);
                } catch (Exception ex) {
                    Logger.Write("MELTAFENBRIA FromSoftphoneOutgoingCall exception: " + ex.Message);
                }
            }
        }

        public void FromSoftphoneIncomingCall(string callId, string callerId)
        {
            lock (deviceLock) {
                Logger.Write("MELTAFENBRIA FromSoftphoneIncomingCall- CallId:" + callId);
                try {
                    if (headset == null)
                        return;
                    if (Call.FindCall(callId) != null)
                        return;
                    if (!headset.Lock()) {
                        Logger.Write("MELTAFENBRIA FromSoftphoneIncomingCall: Unable to lock headset");
                        return;
                    }

                    // Only the first ringing call starts the ringer and caller id; later ones
                    // queue silently until the earlier call is answered or ended.
                    if (Call.FindCall(CallState.IncomingRing) == null) { // this is the first call - ring
                        headset.SetRinger(true);
                        if (headset.IsCallerIdSupported)
                            headset.SetCallerId(callerId);
                    }
                    
                    new Call(callId, CallState.IncomingRing, CallType.IncomingCall);
                } catch (Exception ex) {
                    Logger.Write("MELTAFENBRIA FromSoftphoneIncomingCall exception: " + ex.Message);
                }
            }
        }

        public void FromSoftphoneCallInProgress(string callId)
        {
            lock (deviceLock) {
                Logger.Write(String.Format("MELTAFENBRIA FromSoftphoneCallInProgress - CallId: {0} NumberOfCalls: {1}", callId, Call.NumberOfCalls()));
                try {
                    bool incomingCall = false;
                    Call newCall = Call.FindCall(callId);
                    if (newCall == null)
                        return;
                    if (newCall.onRemotehold)
                        newCall.onRemotehold = false;
                    // A call the user is holding or ending is not moved back to InProgress by a
                    // late in-progress event.
                    if (newCall.GetCallState() == CallState.OnHoldPending || newCall.GetCallState() == CallState.FinishPending)
                        return;

                    // If headset.IsLocked is false, we probably lost the signaling because the software has reconnected to the whispering headset service. This can happen for example,
                    // when the user has put the headset in the charging stand and removed it again. 

                    //Stop the timer that times the hook switch.
                    onHookTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    
                    // Recorded before the state change, because afterwards the call no longer
                    // shows that it was ringing.
                    if (newCall.GetCallState() == CallState.IncomingRingInProgressPending || newCall.GetCallState() == CallState.IncomingRing)
                        incomingCall = true;
                    newCall.SetCallState(CallState.InProgress);
                    if (headset != null && headset.IsLocked)
                    {
                        headset.SetHookState(true);
                        // The hold indicator stays on while any other call remains on local hold,
                        // even though this call is now in progress.
                        headset.SetCallOnHold(Call.FindCall(CallState.OnLocalHold) != null);
                        currentPhoneKeys = "";
                        if (incomingCall)
                            headset.SetRinger(false);
                        // After one ringing call is answered, the next ringing call, if any,
                        // restarts the ringer.
                        Call nextIncomingCall = Call.FindCall(CallState.IncomingRing);
                        if (nextIncomingCall != null)
                        {
                            headset.SetRinger(true);
                            if (headset.IsCallerIdSupported)
                            {
                                if (!string.IsNullOrEmpty(nextIncomingCall.calledParty))
                                    headset.SetCallerId(nextIncomingCall.calledParty);
                            }
                        }
                    }
                } catch (Exception ex) {
                    Logger.Write("MELTAFENBRIA FromSoftphoneCallInProgress exception: " + ex.Message);
                }
            }
        }
        
        public void FromSoftphoneCallEnded(string callId)
        {
            lock (deviceLock) {
                Logger.Write("MELTAFENBRIA FromSoftphoneCallEnded - CallId: " + callId);
                try {
                    bool wasAlerting = false;
                    Call callToDelete = Call.FindCall(callId);
                    if (callToDelete == null)
                        return;

                    CallState oldState = callToDelete.GetCallState();
                    // The ringer is switched off only for calls still ringing or being answered;
                    // wasAlerting is set only if the headset could actually be updated.
                    if (oldState == CallState.IncomingRing || oldState == CallState.IncomingRingInProgressPending)
                    {
                        if (headset != null && headset.IsLocked) {               
                            wasAlerting = true;
                            // Turn ringer off when an the ringing call is ended
                            headset.SetRinger(false);
                        }
                    }

                    callToDelete.DeleteCall();

                    if (headset != null && headset.IsLocked)
                    {
                        // With a held call left, hold stays shown and the hook follows whether any
                        // other call is still active.
                        if (Call.GetNextOnHoldCall() != null)
                        {
                            headset.SetCallOnHold(true);
                            headset.SetHookState(AnyCallsActive());
                        }
                        else
                        {
                            Call nextIncomingCall = null;
                            // The next ringing call is announced only when the ended call was the
                            // one ringing; otherwise it is already ringing.
                            if (wasAlerting)
                                nextIncomingCall = Call.FindCall(CallState.IncomingRing);
                            if (nextIncomingCall != null)
                            {
                                headset.SetRinger(true);
                                if (headset.IsCallerIdSupported)
                                    headset.SetCallerId(nextIncomingCall.calledParty);
                            }
                            else if (AnyCallsActive())
                            {
                                headset.SetHookState(true);
                            }
                            // No calls active or on hold
                            // While the off-hook event window is open, do not set the headset back on-hook immediately - use a timer to set the headset on-hook with a short delay.
                            // The reason is that there can be conditions where the SetHookState will fire right after this one turning off the headset. One such condition is when
                            // the user has the headset on and removes it. Then the headset sends off-hook (because the user doesn't have the headset on anymore) only to send an on-hook
                            // a split second later. The the headset is placed back on the users head, an off-hook will be sent.
                            // Since the timer is disabled if the off-hook occurs within 400 ms, we will not see the headset being unexpectedly enabled/disabled this way. 
                            else if (offHookEventWindowOpen)
                            {
                                Logger.Write("MELTAFENBRIA Starting on-hook timer");
                                onHookTimer.Change(ON_HOOK_DELAY_MS, Timeout.Infinite);
                            }
                            else
                            {
                                headset.SetHookState(false);
                            }
                            // Reached only when no call is on hold, so the hold indicator is
                            // always cleared here.
                            headset.SetCallOnHold(false);
                        }
                        // When the last call is gone the mute indicator is cleared and the device
                        // released for other applications.
                        if (Call.NumberOfCalls() == 0)
                        {
                            headset.SetMicrophoneMuted(false); // clear led in headset
                            headset.Unlock();
                        }
                    }
                } catch (Exception ex) {
                    Logger.Write("MELTAFENBRIA FromSoftphoneCallEnded exception: " + ex.Message);
                }
            }
        }

        public void FromSoftphoneCallOnHold(string callId)
        {
            lock (deviceLock) {
                Logger.Write(String.Format("MELTAFENBRIA FromSoftphoneCallOnHold - CallId: {0} NumberOfCalls: {1}", callId, Call.NumberOfCalls()));
                try {
                    // Without hold support on the headset, held calls count as active in
                    // AnyCallsActive.
                    if (headset == null)
                        return;
                    Call newCall = Call.FindCall(callId);
                    if (newCall == null || newCall.GetCallState() == CallState.OnLocalHold)
                        return;
                    bool wasIncoming = newCall.GetCallState() == CallState.IncomingRing;
                    headset.SetCallOnHold(true);
                    newCall.SetCallState(CallState.OnLocalHold);
                    // While a call rings the hook is left unchanged; otherwise the hook stays on
                    // for remaining active calls, or goes on-hook after the usual delay.
                    if (Call.FindCall(CallState.IncomingRing) == null) {
                        if (AnyCallsActive()) {
                            headset.SetHookState(true);
                        } else {
                            Logger.Write("MELTAFENBRIA Starting on-hook timer");
                            onHookTimer.Change(ON_HOOK_DELAY_MS, Timeout.Infinite);
                        }
                    }
                    if (wasIncoming) {
                        
                        headset.SetRinger(false);
                    }
                    // A pending redial is dialed only once every hold request has been confirmed,
                    // so the new call is not placed while another is still being held.
                    if (redialPending && Call.FindCall(CallState.OnHoldPending) == null) {
                        redialPending = false;        
                        redialNumber = currentPhoneKeys;
                        softphone.Dial(currentPhoneKeys);
                    }
                } catch (Exception ex) {
                    Logger.Write("MELTAFENBRIA FromSoftphoneCallOnHold exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// A '+' drops the key after it, for example "12+34" becomes "124" and "1++2" becomes "1+";
        /// an empty input gives an empty string.
        /// </summary>
        private string SpeedDialCleanup()
        {
            if (currentPhoneKeys.Length > 0)
            {
                string newPhoneKeys = "";
                bool lastWasCommand = false;
                for (int i = 0; i < currentPhoneKeys.Length; i++)
                {
                    if (!lastWasCommand)
                        newPhoneKeys += currentPhoneKeys[i];
                    lastWasCommand = (currentPhoneKeys[i] == '+');
                }
                return (newPhoneKeys);
            }
            return ("");
        }

        /// <summary>
        /// Calls ringing, pending finish or pending hold never count as active; held calls count
        /// only when the headset cannot show hold itself.
        /// </summary>
        private bool AnyCallsActive()
        {
            bool foundCallInProgress = Call.FindCall(CallState.InProgress) != null;
            bool foundCallInProgressInPending = Call.FindCall(CallState.InProgressPending) != null || Call.FindCall(CallState.IncomingRingInProgressPending) != null;
            bool foundCallInOutgoingRing = Call.FindCall(CallState.OutgoingRing) != null;
            bool foundCallOnLocalHold = Call.FindCall(CallState.OnLocalHold) != null;
            if (headset != null && headset.IsCallOnHoldSupported)
            {
                if (!foundCallInProgress && !foundCallInProgressInPending && !foundCallInOutgoingRing)
                    return false;
            }
            else
            {
                if (!foundCallInProgress && !foundCallInProgressInPending && !foundCallInOutgoingRing && !foundCallOnLocalHold)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on a timer thread; it disarms itself first so it fires once, and only drives a
        /// headset that is still locked.
        /// </summary>
        private void SetOnHookDelayed(object state)
        {
            onHookTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (headset != null)
            {
                if (headset.IsLocked)
                {
                    Logger.Write("MELTAFENBRIA Setting hook switch = false delayed");
                    headset.SetHookState(false);
                }
                else
                {
                    Logger.Write("MELTAFENBRIA SetOnHookDelayed : Device not locked!");
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread; closing the window makes later ended calls set the headset
        /// on-hook immediately again.
        /// </summary>
        private void OffHookEventWindowExpired(object state)
        {
            offHookEventWindowTimer.Change(Timeout.Infinite, Timeout.Infinite);
            offHookEventWindowOpen = false;
            Logger.Write("MELTAFENBRIA Off-hook event window closed");
        }
    }
}
