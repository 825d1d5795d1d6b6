/*
 * Keeps a headset device and a softphone in step around a shared call registry. FromHeadset
 * methods turn hook, flash, key and button events into softphone actions. FromSoftphone callbacks
 * update call states and set the headset's hook, ringer, hold, caller-id and mute indicators. Many
 * actions only mark a call pending (OnHoldPending, InProgressPending, FinishPending,
 * IncomingRingInProgressPending), and a later softphone callback finishes the change. Three
 * one-shot timers handle hook timing: a delayed on-hook, a short window after the headset goes
 * on-hook, and a window in which the headset's next off-hook report is ignored. Softphone
 * callbacks and the ignore-window tick run under lock(this); headset handlers do not take the
 * lock.
 */
using System;
using System.Collections;
using System.Threading;

using ValmeRen;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace GaldeviaOneXIntegration_Part.Integration
{
    internal class CallManager
    {
        /// <summary>
        /// Delay before SetOnHookDelayed sets the headset on-hook. It is armed when a call ends
        /// while the off-hook event window is open, or when a hold leaves no active call.
        /// </summary>
        private const int ON_HOOK_DELAY_MS = 400;
        /// <summary>
        /// How long the off-hook event window stays open after the headset goes on-hook while a
        /// call was in progress.
        /// </summary>
        private const int OFF_HOOK_EVENT_TIMEOUT_MS = 200;
        /// <summary>
        /// The ignore window lasts this long for its first tick. Each extra tick adds
        /// OFF_HOOK_EXTEND_IGNORE_MS, up to OFF_HOOK_IGNORE_MAX_TICKS ticks, so the longest window
        /// is 1500 + 500 + 500 = 2500 ms.
        /// </summary>
        private const int OFF_HOOK_EVENT_IGNORE_MS = 1500;
        private const int OFF_HOOK_EXTEND_IGNORE_MS = 500;
        private const int OFF_HOOK_IGNORE_MAX_TICKS = 3;

        private static readonly CallManager instance = new CallManager();
        private ITelephonyDevice headset;
        private ISoftphone softphone;
        bool redialPending;
        bool offHookEventWindowOpen;
        bool muted;
        /// <summary>
        /// resumeCallPending is set when a flash resumes a held call. Together with
        /// hookSwitchPendingForHold, it marks the next headset on-hook as the result of that
        /// resume, so the on-hook handler drops no calls.
        /// </summary>
        bool resumeCallPending;
        bool hookSwitchPendingForHold;
        /// <summary>
        /// Last hook state the headset reported, recorded even while no softphone is set. It
        /// decides whether setting the hook to off-hook should first open the ignore window.
        /// </summary>
        bool lastHookStateFromHeadset;
        string redialNumber;
        /// <summary>
        /// Digits typed on the headset keypad. They are cleared on on-hook, flash, call progress
        /// and headset removal, and dialled on off-hook.
        /// </summary>
        string currentPhoneKeys = "";
        private readonly System.Threading.Timer onHookTimer;
        private readonly System.Threading.Timer offHookEventWindowTimer;
        private readonly System.Threading.Timer offHookIgnoreTimer;
        /// <summary>
        /// These three fields describe the ignore window. ignoreOffHookEvent says it is open,
        /// ignoreOffHookTicks counts the timer ticks so far, and expectedIgnoreOffHookTicks is the
        /// count at which it closes.
        /// </summary>
        private int expectedIgnoreOffHookTicks;
        private int ignoreOffHookTicks;
        private bool ignoreOffHookEvent;

        public static CallManager Instance
        {
            get { return CallManager.instance; }
        }

        private CallManager()
        {
            this.muted = false;
            // A due time of -1 (Timeout.Infinite) creates each timer disarmed. Change(ms, -1) then
            // arms one single shot, and Change(-1, -1) disarms it again.
            this.onHookTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.SetOnHookDelayed), null, -1, -1);
            this.offHookEventWindowTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.OffHookEventWindowExpired), null, -1, -1);
            this.offHookIgnoreTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.IgnoreOffHookWindowTick), null, -1, -1);
        }

        /// <summary>
        /// Sets the softphone; when it goes away, all known calls are ended.
        /// </summary>
        /// <param name="softphone"></param>
        public void SetSoftphone(ISoftphone softphone)
        {
            this.softphone = softphone;
            if (softphone == null)
            {
                // Each FromSoftphoneCallEnded deletes its call, so the loop runs over the snapshot
                // copy rather than the live list.
                foreach (Call call in Call.GetAllCalls())
                    FromSoftphoneCallEnded(call.CallId);
            }
        }

        /// <summary>
        /// Sets the headset and brings it in line with the current calls.
        /// </summary>
        /// <param name="headset"></param>
        public void SetHeadset(ITelephonyDevice headset)
        {
            this.headset = headset;
            this.redialPending = false;
            if (headset != null)
            {
                // A headset attached during calls is locked and set off-hook. With hold support
                // and a held call it also shows hold, and it goes back on-hook when the only calls
                // are held ones. Example: one held call and nothing active gives hook true, then
                // hold true, then hook false.
                Call call = Call.FindCall(CallState.OnLocalHold);
                bool activeOrDialing = AnyCallsActive();
                if ((activeOrDialing == true) || (call != null))
                {
                    if (headset.Lock())
                    {
                        headset.SetHookState(true);
                        if ((headset.IsCallOnHoldSupported == true) && (call != null))
                        {
                            headset.SetCallOnHold(true);
                            if (activeOrDialing == false)
                            {
                                headset.SetHookState(false);
                            }
                        }
                    }
                }
                else
                {
                    // With no active or held call, the headset only rings and shows caller id for
                    // the oldest ringing call. Caller id comes from partnerDisplayName and is
                    // skipped when that is empty.
                    Call ringingCall = Call.FindCall(CallState.IncomingRing);
                    if ((ringingCall != null) && headset.Lock())
                    {
                        headset.SetRinger(true);
                        if ((headset.IsCallerIdSupported == true) && (ringingCall.partnerDisplayName != ""))
                            headset.SetCallerId(ringingCall.partnerDisplayName);
                    }
                }
            }
            else
                currentPhoneKeys = "";

        }

        public bool IsSoftphoneAvailable()
        {
            return softphone != null;
        }

        // From headset
        public void FromHeadsetMicrophoneMute()
        {
            Logger.Write("AVAYAONEX CallManager.FromHeadsetMicrophoneMute softphone==null:" + (softphone == null) + " headset.IsLocked=" + headset.IsLocked);
            if (softphone == null)
                return;

            if (headset.IsLocked == false)
                return;

            //synchronize mute
            muted = !muted;
            softphone.SetMicrophoneMute(muted);
        }

        /// <summary>
        /// Handles a hook switch change reported by the headset.
        /// </summary>
        /// <param name="offHook"></param>
        public void FromHeadsetHookSwitch(bool offHook)
        {
            this.lastHookStateFromHeadset = offHook;

            if (softphone == null)
                return;

            Logger.Write("AVAYAONEX FromHeadsetHookSwitch - offHook=" + offHook.ToString());
            // Any hook event cancels a pending delayed on-hook, so the headset's own report wins
            // over the timer.
            this.onHookTimer.Change(-1, -1);
            if (offHook)
            {
                this.offHookEventWindowOpen = false;
                // An off-hook report inside the ignore window is swallowed and also closes the
                // window, so only one report is ignored.
                if (ignoreOffHookEvent)
                {
                    Logger.Write("AVAYAONEX CallManager.FromHeadsetHookSwitch - Ignoring hook switch = true (offhook) event.");
                    CancelIgnoreOffHookWindow();
                }
                else
                {
                    Call ringCall = Call.FindCall(CallState.IncomingRing);
                    if (ringCall != null)
                    {
                        // While another call awaits end confirmation, the ringing call is only
                        // marked IncomingRingInProgressPending. FromSoftphoneCallEnded accepts it
                        // once the finishing call is deleted.
                        if (Call.FindCall(CallState.FinishPending) == null)
                            softphone.AcceptCall(ringCall.CallId);

                        ringCall.SetCallState(CallState.IncomingRingInProgressPending);
                    }
                    else
                    {
                        // Off-hook with no ringing call dials any typed digits and keeps them for
                        // redial. An unlocked headset is first locked and unlocked again, and
                        // nothing is dialled if that lock fails.
                        if (this.headset.IsLocked)
                        {
                            if (currentPhoneKeys != "")
                            {
                                //Speed dial when being locked
                                currentPhoneKeys = this.SpeedDialCleanup();
                                this.redialNumber = this.currentPhoneKeys;
                                softphone.Dial(currentPhoneKeys);
                            }
                        }
                        else if (this.headset.Lock())
                        {
                            headset.Unlock();
                            if (currentPhoneKeys != "")
                            {
                                //Speed dial when being locked
                                currentPhoneKeys = this.SpeedDialCleanup();
                                this.redialNumber = this.currentPhoneKeys;
                                softphone.Dial(currentPhoneKeys);
                            }
                        }
                    }
                }
            }
            else
            {
                // Going on-hook ends any ignore window.
                CancelIgnoreOffHookWindow();
                bool hasActiveCall = Call.FindCall(CallState.InProgress) != null;
                Logger.Write("AVAYAONEX FromHeadsetHookSwitch Onhook hasActiveCall:" + hasActiveCall.ToString());
                currentPhoneKeys = "";
                // hookSwitchPendingForHold survives only while a flash resume is pending. Example:
                // a flash resumes a held call (resumeCallPending true), the hold callback arms the
                // delayed on-hook (hookSwitchPendingForHold true), and the resulting on-hook
                // reaches the branch below, which only clears both flags.
                if (resumeCallPending == false)
                    this.hookSwitchPendingForHold = false;

                if ((this.resumeCallPending == true) && (this.hookSwitchPendingForHold == true))
                {
                    Logger.Write("AVAYAONEX FromHeadsetHookSwitch Onhook resumeCallPending && hookSwitchPendingForHold");
                    // Switched off hook because call was resumed from another call
                    this.resumeCallPending = false;
                    this.hookSwitchPendingForHold = false;
                }
                else
                {
                    // drop all calls, except ringing or those on hold
                    ArrayList allCalls = Call.GetAllCalls();
                    Logger.Write("AVAYAONEX FromHeadsetHookSwitch Onhook Terminate all calls except for incoming ring and calls on hold:");
                    foreach (Call call in allCalls)
                    {
                        Logger.Write("AVAYAONEX FromHeadsetHookSwitch Onhook call: " + call.CallId + " " + call.GetCallState());
                        // Active, outgoing and pending calls are ended and marked FinishPending.
                        // FromSoftphoneCallEnded later sets the headset state for each.
                        if ((call.GetCallState() != CallState.IncomingRing) && (call.GetCallState() != CallState.OnLocalHold))
                        {
                            Logger.Write("AVAYAONEX FromHeadsetHookSwitch Onhook softphone.EndCall: " + call.CallId);
                            softphone.EndCall(call.CallId);
                            call.SetCallState(CallState.FinishPending);
                            // will set hookstate to false when call has ended (callback)
                        }
                        else
                        {
                            // Ringing and held calls survive. If a call was in progress, the 200
                            // ms window opens, so an end callback arriving inside it delays the
                            // on-hook by ON_HOOK_DELAY_MS instead of applying it at once. Each
                            // surviving call re-arms the timer.
                            if (hasActiveCall)
                            {
                                // Active call ended, need to wait for any disconnect/hold event to come through
                                // before setting hook switch
                                // for now, just assume there will be one
                                Logger.Write("AVAYAONEX FromHeadsetHookSwitch Onhook Opening off-hook event window");
                                offHookEventWindowOpen = true;
                                offHookEventWindowTimer.Change(OFF_HOOK_EVENT_TIMEOUT_MS, -1);
                            }
                            // incoming or local held -> callback will set hook switch
                        }
                    }
                }
            }
        }

        public void FromHeadsetRedial()
        {
            if (softphone == null)
                return;

            // Workaround : Unlock and lock the device, so another client can lock it, to be able to dial while locked
            if (headset.IsLocked == false)
            {
                // Redial needs the device lockable. It is locked and released at once, and the
                // redial is abandoned if the lock fails.
                if (headset.Lock() == false)
                    return;

                headset.Unlock();
            }
            // Dials the number last dialled from headset digits or from a pending redial.
            softphone.Dial(this.redialNumber);
        }

        public void FromHeadsetRejectCall()
        {
            Call call = Call.FindCall(CallState.IncomingRing);
            // The ringing call is rejected only while the headset is locked. Otherwise, even with
            // a call ringing, every call on local hold is ended and marked FinishPending.
            if ((call != null) && (this.headset.IsLocked == true))
                softphone.RejectCall(call.CallId);
            else
            {
                foreach (Call lCall in Call.GetAllCalls())
                    if (lCall.GetCallState() == CallState.OnLocalHold)
                    {
                        softphone.EndCall(lCall.CallId);
                        lCall.SetCallState(CallState.FinishPending);
                    }
            }
        }

        public void FromHeadsetFlash()
        {
            // All three lookups are taken before any change, so the branches below act on the
            // state at the moment of the flash.
            Call inProgressCall = Call.FindCall(CallState.InProgress);
            Call ringCall = Call.FindCall(CallState.IncomingRing);
            Call onHoldCall = Call.GetNextOnHoldCall();
            
            try
            {
                this.currentPhoneKeys = "";
                // An active call that is not on remote hold is put on hold only when nothing
                // rings. A conference call holds every member of its conference.
                if ((inProgressCall != null) && (ringCall == null) && (inProgressCall.onRemotehold == false))
                {
                    if (inProgressCall.IsConferenceCall() == false)
                    {
                        this.softphone.SetCallOnHold(inProgressCall.CallId);
                        inProgressCall.SetCallState(CallState.OnHoldPending);
                        resumeCallPending = false;
                    }
                    else
                        foreach (Call call in Call.GetConferenceCalls(inProgressCall.conferenceId))
                        {
                            this.softphone.SetCallOnHold(call.CallId);
                            call.SetCallState(CallState.OnHoldPending);
                            resumeCallPending = false;
                        }
                }

                // A ringing call is accepted and marked pending. The in-progress call is not put
                // on hold in this method.
                if (ringCall != null)
                {
                    this.softphone.AcceptCall(ringCall.CallId);
                    ringCall.SetCallState(CallState.IncomingRingInProgressPending);
                }
                else if ((onHoldCall != null) && (inProgressCall == null))
                {
                    if (onHoldCall.IsConferenceCall() == false)
                    {
                        this.softphone.ResumeHeldCall(onHoldCall.CallId);
                        onHoldCall.SetCallState(CallState.InProgressPending);
                        // Marks the coming headset on-hook as caused by this resume so that
                        // FromHeadsetHookSwitch does not drop calls.
                        resumeCallPending = true;
                    }
                    else
                        foreach (Call call in Call.GetConferenceCalls(onHoldCall.conferenceId))
                        {
                            this.softphone.ResumeHeldCall(call.CallId);
                            call.SetCallState(CallState.InProgressPending);
                            resumeCallPending = true;
                        }
                }
            }
            catch (Exception e)
            {
                Logger.Write("AVAYAONEX FromHeadsetFlash exception: " + e.Message);
            }

        }

        public void FromHeadsetFireAlarm()
        {
            string phoneNumber = headset.GetPhoneNumber(PhoneNumberId.FIRE_ALARM_NUMBER);
            if (!String.IsNullOrEmpty(phoneNumber))
                softphone.Dial(phoneNumber);
        }

        /// <summary>
        /// Appends a released phone key to the collected digits.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="keyPressed"></param>
        public void FromHeadsetPhoneKeyNumber(char key, bool keyPressed)
        {
            // Digits are collected on key release only, so each key adds one character.
            if (keyPressed == false)
                currentPhoneKeys += key.ToString();
        }

        /// <summary>
        /// Removes the last collected digit when the clear key is released.
        /// </summary>
        /// <param name="keyPressed"></param>
        public void FromHeadsetPhoneKeyClear(bool keyPressed)
        {
            if ((keyPressed == false) && (currentPhoneKeys.Length > 0))
            {
                String tempKeys = "";
                // Rebuilds the string without its last character, e.g. "123" becomes "12".
                for (int i = 0; i < (currentPhoneKeys.Length - 1); i++)
                    tempKeys += currentPhoneKeys[i].ToString();
                currentPhoneKeys = tempKeys;
            }
        }

        // From softphone
        public void FromSoftphoneMicrophoneMute(bool mute)
        {
            lock (this)
            {
                this.muted = mute;

                // The flag is always stored, but the headset is updated only while calls exist and
                // the headset is locked.
                if ((Call.NumberOfCalls() != 0) && (this.headset != null) && (this.headset.IsLocked))
                {
                    this.headset.SetMicrophoneMuted(mute);
                }
            }
        }

        public void FromSoftphoneOutgoingCall(int callId, string calledNumber)
        {
            lock (this)
            {
                Logger.Write("AVAYAONEX FromSoftphoneOutgoingCall - callId=" + callId);
                try
                {
                    if (this.headset == null)
                        return;

                    // Repeated notifications for a known call id are ignored.
                    if (Call.FindCall(callId) != null)
                        return;

                    // A new outgoing call cancels any pending delayed on-hook and ignore window
                    // before the hook is set.
                    this.onHookTimer.Change(-1, -1);

                    CancelIgnoreOffHookWindow();

                    // The call is registered only if the headset can be locked, so an unlocked
                    // headset leaves the call untracked.
                    if (headset.Lock() == false)
                        return;

                    new Call(callId, CallState.OutgoingRing, CallType.OutgoingCall);

                    // The headset was last reported on-hook while a call rings. The window opens
                    // before SetHookState(true), so an off-hook report inside it is swallowed
                    // instead of answering the ringing call.
                    if ((this.lastHookStateFromHeadset == false) && Call.Any(CallState.IncomingRing))
                        StartIgnoreOffHookWindow();

                    this.headset.SetHookState(true);
                }
                catch (Exception e)
                {
                    Logger.Write("AVAYAONEX FromSoftphoneOutgoingCall exception: " + e.Message);
                }
            }
        }

        public void FromSoftphoneIncomingCall(int callId, string callerId)
        {
            lock (this)
            {
                Logger.Write("AVAYAONEX FromSoftphoneIncomingCall - callId=" + callId);
                try
                {
                    if (this.headset == null)
                        return;

                    if (Call.FindCall(callId) != null)
                        return;

                    // Do not ring the headset if it cannot be locked
                    if (this.headset.Lock() == false)
                    {
                        Logger.Write("AVAYAONEX FromSoftphoneIncomingCall: Unable to lock headset");
                        return;
                    }

                    // Make sure ringer is only on for one call, or it might be confusing for user
                    if (Call.FindCall(CallState.IncomingRing) == null)
                    {
                        this.headset.SetRinger(true);
                        if (this.headset.IsCallerIdSupported)
                            this.headset.SetCallerId(callerId);
                    }

                    new Call(callId, CallState.IncomingRing, CallType.IncomingCall);
                }
                catch (Exception e)
                {
                    Logger.Write("AVAYAONEX FromSoftphoneIncomingCall exception: " + e.Message);
                }
            }
        }

        public void FromSoftphoneCallInProgress(int callId)
        {
            lock (this)
            {
                Logger.Write("AVAYAONEX FromSoftphoneCallInProgress - callId=" + callId);
                bool startFlashWindow = false;
                try
                {
                    bool stopRing = false;
                    Call call = Call.FindCall(callId);
                    if (call == null)
                        return;

                    // Any progress event clears remote hold.
                    if (call.onRemotehold == true)
                        call.onRemotehold = false;

                    // Calls waiting for a hold or an end they requested ignore progress events, so
                    // the pending state is not overwritten.
                    if ((call.GetCallState() == CallState.OnHoldPending) || (call.GetCallState() == CallState.FinishPending))
                        return;

                    this.onHookTimer.Change(-1, -1);

                    if ((call.GetCallState() == CallState.IncomingRingInProgressPending) || (call.GetCallState() == CallState.IncomingRing))
                        stopRing = true;

                    call.SetCallState(CallState.InProgress);

                    if ((this.headset != null) && (this.headset.IsLocked))
                    {
                        this.headset.SetHookState(true);
                        // Opens the ignore window under the same condition as outgoing calls,
                        // unless a resume is pending. It is started after the try block, so it
                        // still runs if a later headset call throws.
                        startFlashWindow = this.lastHookStateFromHeadset == false && Call.Any(CallState.IncomingRing) && Call.Any(CallState.InProgressPending) == false;
                        
                        // hookstate may have been set false during previous operation
                        headset.SetCallOnHold(Call.FindCall(CallState.OnLocalHold) != null);

                        currentPhoneKeys = "";
                        if (stopRing)
                            headset.SetRinger(false);

                        if (this.muted)
                            this.headset.SetMicrophoneMuted(true);

                        // A call still ringing keeps the ringer on and shows its calledParty as
                        // caller id when that is not empty.
                        Call ringCall = Call.FindCall(CallState.IncomingRing);
                        if (ringCall != null)
                        {
                            headset.SetRinger(true);
                            if ((this.headset.IsCallerIdSupported) && (!String.IsNullOrEmpty(ringCall.calledParty)))
                                this.headset.SetCallerId(ringCall.calledParty);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Write("AVAYAONEX FromSoftphoneCallInProgress exception: " + e.Message);
                }

                if (startFlashWindow)
                    StartIgnoreOffHookWindow();
            }
        }

        /// <summary>
        /// The headset follows the first matching case after the call is deleted. In order: accept
        /// a call waiting for the end, resume a pending held call, show hold for held calls, ring
        /// for a ringing call, stay off-hook for active calls, delay the on-hook if the window is
        /// open, or go on-hook.
        /// </summary>
        public void FromSoftphoneCallEnded(int callId)
        {
            lock (this)
            {
                Logger.Write("AVAYAONEX FromSoftphoneCallEnded - callId=" + callId);
                try
                {
                    bool ringLastCall = false;
                    Call call = Call.FindCall(callId);
                    if (call == null)
                    {
                        Logger.Write("AVAYAONEX FromSoftphoneCallEnded - call not found, returning");
                        return;
                    }

                    Logger.Write("AVAYAONEX FromSoftphoneCallEnded - callstate: " + call.GetCallState());

                    CallState endedCallState = call.GetCallState();

                    if ((endedCallState == CallState.IncomingRing) || 

                        //in EPI+ FinishPending calls are sometimes signaled as disconnected by AE-Services before
                        //they are put on hold, so we add code to handle these
                        (endedCallState == CallState.IncomingRingInProgressPending))
                    {
                        if ((this.headset != null) && (this.headset.IsLocked))
                        {
                            Logger.Write("AVAYAONEX FromSoftphoneCallEnded - set ringer false");
                            // Records that the ended call had been ringing. Only then does the
                            // ringer turn back on for another ringing call.
                            ringLastCall = true;
                            this.headset.SetRinger(false);
                        }
                    }

                    // The call is deleted before the lookups below, so it no longer counts as
                    // active, held or pending.
                    call.DeleteCall();
                    

                    if ((this.headset != null) && (this.headset.IsLocked))
                    { 
                        Logger.Write("AVAYAONEX FromSoftphoneCallEnded - headset:" + headset.Name);

                        Call incomingRingInProgressPendingcall = Call.FindCall(CallState.IncomingRingInProgressPending);
                        Call inProgressPendingcall = Call.FindCall(CallState.InProgressPending);
                        Logger.Write("AVAYAONEX FromSoftphoneCallEnded - incomingRingInProgressPendingcall:" + incomingRingInProgressPendingcall + " inProgressPendingcall:" + inProgressPendingcall + " ");
                        if (incomingRingInProgressPendingcall != null)
                        {
                            Logger.Write("AVAYAONEX FromSoftphoneCallEnded - softphone.AcceptCall: " + incomingRingInProgressPendingcall.CallId);
                            softphone.AcceptCall(incomingRingInProgressPendingcall.CallId);
                            // will set hookstate true after call has begun
                        }
                        else
                        if (inProgressPendingcall != null)
                        {
                            Logger.Write("AVAYAONEX FromSoftphoneCallEnded - softphone.ResumeHeldCall: " + inProgressPendingcall.CallId);
                            softphone.ResumeHeldCall(inProgressPendingcall.CallId);
                            // will set hookstate true after call has begun
                        }
                        else if (Call.GetNextOnHoldCall() != null)
                        {
                            Logger.Write("AVAYAONEX FromSoftphoneCallEnded - headset.setcallonhold(true) anycallsactive:" + AnyCallsActive());

                            headset.SetCallOnHold(true);
                            headset.SetHookState(AnyCallsActive());
                        }
                        else
                        {
                            // Unless incoming ring
                            Call ringingCall = null;
                            if (ringLastCall == true)
                                ringingCall = Call.FindCall(CallState.IncomingRing);

                            if (ringingCall != null)
                            {
                                Logger.Write("AVAYAONEX FromSoftphoneCallEnded - headset.setringer(true)");

                                headset.SetRinger(true);
                                if (headset.IsCallerIdSupported)
                                {
                                    Logger.Write("AVAYAONEX FromSoftphoneCallEnded - headset.setcallerid" + ringingCall.calledParty);
                                    headset.SetCallerId(ringingCall.calledParty);
                                }
                            }
                            else if (AnyCallsActive())
                            {
                                Logger.Write("AVAYAONEX FromSoftphoneCallEnded - headset.sethookstate(true)");
                                // not allowed to turn headset off before local device hold call (device will revert)
                                headset.SetHookState(true);
                            }
                            else if (this.offHookEventWindowOpen)
                            {
                                Logger.Write("AVAYAONEX Starting on-hook timer");

                                // Expecting event indicating set hook state should not be changed
                                this.onHookTimer.Change(ON_HOOK_DELAY_MS, -1);
                            }
                            else
                            {
                                Logger.Write("AVAYAONEX FromSoftphoneCallEnded - headset.sethookstate(false)");
                                // no incomingring -> set headset off
                                headset.SetHookState(false);
                            }

                            Logger.Write("AVAYAONEX FromSoftphoneCallEnded - headset.setcallonhold(false)");

                            // turn off hold when current call or ring ended
                            headset.SetCallOnHold(false);
                        }

                        // Runs after every branch above. With no calls left, mute is cleared and
                        // the headset lock released.
                        if (Call.NumberOfCalls() == 0)
                        {
                            headset.SetMicrophoneMuted(false);
                            headset.Unlock();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Write("AVAYAONEX FromSoftphoneCallEnded exception: " + e.Message);
                }
            }
        }

        public void FromSoftphoneCallOnHold(int callId)
        {
            lock (this)
            {
                Logger.Write("AVAYAONEX FromSoftphoneCallOnHold - callId=" + callId);

                try
                {
                    if (this.headset == null)
                        return;

                    Call call = Call.FindCall(callId);
                    // Unknown calls and calls already on local hold are ignored, so duplicate hold
                    // events change nothing.
                    if ((call == null) || (call.GetCallState() == CallState.OnLocalHold)) 
                        return;

                    // A hold this side requested promotes the oldest other held call, except for
                    // conference members. Example: A is held by a flash while B waits; B is
                    // resumed and marked InProgressPending, and A becomes OnLocalHold.
                    if (call.GetCallState() == CallState.OnHoldPending)
                    {
                        Call nextHeldCall = Call.GetNextOnHoldCall();
                        if ((nextHeldCall != null) && (call.IsConferenceCall() == false))
                        {
                            //Another call is resumed 
                            //when current active call is changed to local hold.
                            this.softphone.ResumeHeldCall(nextHeldCall.CallId);
                            nextHeldCall.SetCallState(CallState.InProgressPending);
                            headset.SetHookState(true);
                            headset.SetCallOnHold(false);
                        }

                        // Incoming ring or call resume, headset icon is removed when remote hold is received from retrieving call
                        call.SetCallState(CallState.OnLocalHold);
                    }

                    bool stopRing = call.GetCallState() == CallState.IncomingRing;

                    if (this.headset.IsCallOnHoldSupported)
                        this.headset.SetCallOnHold(true);

                    call.SetCallState(CallState.OnLocalHold);

                    // With no ringing call, the hook stays off while calls are active. Otherwise a
                    // delayed on-hook is armed and hookSwitchPendingForHold set, so a following
                    // on-hook during a flash resume drops no calls.
                    if (Call.FindCall(CallState.IncomingRing) == null)
                    {
                        if (AnyCallsActive())
                        {
                            headset.SetHookState(true);
                        }
                        else
                        {
                            Logger.Write("AVAYAONEX Starting on-hook timer");

                            this.onHookTimer.Change(ON_HOOK_DELAY_MS, -1);
                            this.hookSwitchPendingForHold = true;
                        }
                    }

                    if (stopRing)
                        headset.SetRinger(false);

                    // A pending redial dials the typed digits once no hold is still awaited, and
                    // stores them as the redial number.
                    if ((redialPending == true) && (Call.FindCall(CallState.OnHoldPending) == null))
                    {
                        this.redialPending = false;
                        this.redialNumber = this.currentPhoneKeys;
                        this.softphone.Dial(this.currentPhoneKeys);
                    }
                }
                catch (Exception e)
                {
                    Logger.Write("AVAYAONEX FromSoftphoneCallOnHold exception: " + e.Message);
                }
            }
        }

        public void FromSoftphoneCallResumed(int callId)
        {
            lock (this)
            {
                Logger.Write("AVAYAONEX FromSoftphoneCallResumed - call ID:" + callId);

                Call call = Call.FindCall(callId);
                if (call == null)
                {
                    Logger.Write("AVAYAONEX FromSoftphoneCallResumed - call ID not found");
                    return;
                }
        
                // Resumed from local hold. Otherwise call resume
                if (call.GetCallState() == CallState.OnLocalHold)
                {
                    call.SetCallState(CallState.InProgress);

                    if (this.headset != null)
                    {
                        this.headset.SetHookState(true);
                        if (this.lastHookStateFromHeadset == false && Call.Any(CallState.IncomingRing) && Call.Any(CallState.InProgressPending) == false)
                            StartIgnoreOffHookWindow();

                        if (Call.FindCall(CallState.OnLocalHold) == null)
                            this.headset.SetCallOnHold(false);
                    }
                }
                // Cleared for any known call, so a resume cancels the hold marker even when the
                // state did not change.
                this.hookSwitchPendingForHold = false;
            }

        }

        /// <summary>
        /// Drops each character that follows a '+'. Example: "12+34" gives "12+4", and "++5" gives
        /// "+" because the skipped second '+' still becomes lastChar.
        /// </summary>
        public String SpeedDialCleanup()
        {
            if (currentPhoneKeys.Length > 0)
            {
                String lastChar = "";
                String tempKeys = "";
                for (int i = 0; i < currentPhoneKeys.Length; i++)
                {
                    if (lastChar != "+")
                        tempKeys += currentPhoneKeys[i].ToString();

                    // Skip the character following a '+'
                    lastChar = currentPhoneKeys[i].ToString();
                }
                return tempKeys;
            }
            else
                return "";
        }

        /// <summary>
        /// Returns true if any call is in progress, pending progress or ringing outgoing. Calls on
        /// local hold count only when the headset lacks hold support. Example: a single held call
        /// gives false with hold support and true without it.
        /// </summary>
        private bool AnyCallsActive()
        {
            bool inProgress = Call.FindCall(CallState.InProgress) != null;
            bool inProgressPendingExt = Call.FindCall(CallState.InProgressPending) != null || Call.FindCall(CallState.IncomingRingInProgressPending) != null;
            bool outgoing = Call.FindCall(CallState.OutgoingRing) != null;
            bool onLocalHold = Call.FindCall(CallState.OnLocalHold) != null;
            // Headset allows phone to be dedicated call device,so headset phone key can be turned off (DualCall)after forme call, but former call can resume call again (DualCall)
            // This is why we exclude onLocalHold check here
            if ((this.headset != null) && (this.headset.IsCallOnHoldSupported == true))
            {
                if ((inProgress == false) && (inProgressPendingExt == false) && (outgoing == false))
                    return false;
            }
            else
            {
                if ((inProgress == false) && (inProgressPendingExt==false) && (outgoing == false) && (onLocalHold == false))
                    return false;
            }

            return true;
        }

        private void SetOnHookDelayed(Object state)
        {
            // Disarms itself so it fires once. It runs without the lock and changes the hook only
            // if the headset is still locked.
            this.onHookTimer.Change(-1, -1);  // Single shot
            if (this.headset != null)
            {
                if (this.headset.IsLocked)
                {
                    Logger.Write("AVAYAONEX Setting hook switch = false delayed");
                    this.headset.SetHookState(false);
                }
                else
                    Logger.Write("AVAYAONEX SetOnHookDelayed : Device not locked!");
            }
        }

        private void OffHookEventWindowExpired(Object state)
        {
            // Closing the window makes later end callbacks set the headset on-hook at once rather
            // than delaying.
            this.offHookEventWindowTimer.Change(-1, -1);
            this.offHookEventWindowOpen = false;
            Logger.Write("AVAYAONEX Off-hook event window closed");
        }

        private void IgnoreOffHookWindowTick(Object state)
        {
            lock (this)
            {
                if (this.ignoreOffHookEvent)
                {
                     // Each tick counts one period. Example: expectedIgnoreOffHookTicks 3 rearms
                     // for 500 ms after ticks 1 and 2, then closes at tick 3, 2500 ms after the
                     // start.
                     this.ignoreOffHookTicks++;
                    if (this.ignoreOffHookTicks >= this.expectedIgnoreOffHookTicks)
                    {
                        CancelIgnoreOffHookWindow();
                        Logger.Write("AVAYAONEX CallManager.IgnoreOffHookWindowTick - Stopped ignoring Off-hook event.");
                        return;
                    }
                    this.offHookIgnoreTimer.Change(-1, -1);
                    offHookIgnoreTimer.Change(OFF_HOOK_EXTEND_IGNORE_MS, -1);
                }
            }
        }

        private void StartIgnoreOffHookWindow()
        {
            // The first start opens a 1500 ms window with one expected tick. Further starts while
            // it is open raise the expected count by one, up to 3, and leave the timer alone.
            if (ignoreOffHookEvent == false)
            {
                Logger.Write("AVAYAONEX CallManager.StartIgnoreOffHookWindow - Starting the window ignoring Off-hook event.");

                ignoreOffHookEvent = true;
                ignoreOffHookTicks = 0;
                expectedIgnoreOffHookTicks = 1;
                offHookIgnoreTimer.Change(OFF_HOOK_EVENT_IGNORE_MS, -1);
            }
            else
            {
                // This is hardly ever seen. Webex activity can set this to everything between 1 and 3. Do not remove this logic.
                this.expectedIgnoreOffHookTicks = Math.Min(this.expectedIgnoreOffHookTicks + 1, OFF_HOOK_IGNORE_MAX_TICKS);
            }
        }

        private void CancelIgnoreOffHookWindow()
        {
            // Disarms the timer and resets all three fields, so the next start begins a fresh 1500
            // ms window.
            this.offHookIgnoreTimer.Change(-1, -1);
            this.ignoreOffHookEvent = false;
            this.expectedIgnoreOffHookTicks = 0;
            this.ignoreOffHookTicks = 0;
        }
    }
}
