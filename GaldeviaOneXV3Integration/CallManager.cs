/*
 * Keeps a headset device and a softphone in step during calls. Headset events arrive through the
 * FromHeadset methods and become softphone commands. Softphone events arrive through the
 * FromSoftphone methods and drive the headset's hook state, ringer, hold indicator, caller ID and
 * mute. Both sides share one Calls collection, and its per-call states decide how each later event
 * is handled; these include pending states set before the softphone confirms an action. Three
 * one-shot timers handle timing: a delayed on-hook, a short window after an on-hook, and a window
 * that swallows an off-hook event the headset may send back after this code sets it off-hook.
 */
using System;
using System.Linq;
using Autofac;
using ValmeRen;
using System.Threading;

namespace GaldeviaOneXV3Integration
{
    [System.Runtime.Remoting.Contexts.Synchronization]
    public class CallManager : ICallManager
    {
        /// <summary>
        /// Delay before the headset is put on-hook after the last active call ends or is held. A
        /// new outgoing call, an in-progress report or a hook-switch event stops the timer before
        /// it fires.
        /// </summary>
        private const int ON_HOOK_DELAY_MS = 400;
        /// <summary>
        /// How long the window opened by a headset on-hook stays open. While it is open,
        /// FromSoftphoneCallEnded starts the delayed on-hook instead of switching the hook at once.
        /// </summary>
        private const int OFF_HOOK_EVENT_TIMEOUT_MS = 200;

        /// <summary>
        /// Length of the first tick of the off-hook ignore window.
        /// </summary>
        private const int OFF_HOOK_EVENT_IGNORE_MS = 1500;
        /// <summary>
        /// Length of each further tick when the ignore window is extended.
        /// </summary>
        private const int OFF_HOOK_EXTEND_IGNORE_MS = 500;
        /// <summary>
        /// Caps the ticks of the ignore window, so it lasts at most 1500 + 2 × 500 = 2500 ms.
        /// </summary>
        private const int OFF_HOOK_IGNORE_MAX_TICKS = 3;

        /// <summary>
        /// Taken by most public handlers and by the ignore-window tick, so call states and headset
        /// commands from different threads do not interleave. Monitor locks are re-entrant, so a
        /// handler may call another locking handler on the same thread.
        /// </summary>
        private readonly object lockObject = new object();
        private readonly ICalls calls;
        private readonly Timer offHookEventWindowTimer;
        private readonly Timer onHookTimer;

        private readonly Timer offHookIgnoreTimer;
        private ITelephonyDevice headset;
        private bool muted;
        /// <summary>
        /// Last hook state the headset reported, recorded even while no softphone is set. It is
        /// used to predict whether SetHookState(true) will make the headset report an off-hook
        /// event.
        /// </summary>
        private bool lastHookStateFromHeadset;
        /// <summary>
        /// Digits typed on the headset while no call is in progress; they are dialled when the
        /// headset goes off-hook.
        /// </summary>
        private string currentPhoneKeys = "";
        /// <summary>
        /// Set by an on-hook while a call was in progress and ringing or held calls remain; cleared
        /// by the next off-hook or by its timer.
        /// </summary>
        private bool offHookEventWindowOpen;

        /// <summary>
        /// Number of ticks the current ignore window must run before it closes, from 1 to
        /// OFF_HOOK_IGNORE_MAX_TICKS.
        /// </summary>
        private int expectedIgnoreOffHookTicks;
        private int ignoreOffHookTicks;
        private bool ignoreOffHookEvent;
        private string redialNumber;
        private bool redialPending;
        private ISoftphone softphone;
        private ILogger logger;

        /// <summary>
        /// All three timers are created disabled (Infinite due time and period) and are only
        /// started later through Change as one-shot timers. The logger is resolved from the IoC
        /// container, so the container must be configured before construction.
        /// </summary>
        public CallManager()
        {
            muted = false;
            logger = IocContainer.Container.Resolve<ILogger>();

            onHookTimer = new Timer(SetOnHookDelayed, null, Timeout.Infinite, Timeout.Infinite);
            offHookEventWindowTimer = new Timer(OffHookEventWindowExpired, null, Timeout.Infinite, Timeout.Infinite);
            offHookIgnoreTimer = new Timer(IgnoreOffHookWindowTick, null, Timeout.Infinite, Timeout.Infinite);

            calls = new Calls();
        }

        public ICalls Calls
        {
            get { return calls; }
        }

        /// <summary>
        /// Setting a different, non-null headset syncs it to the calls already tracked. If a call
        /// is active or locally held, the headset is locked and set off-hook, and the softphone is
        /// asked for its call status. When only a held call exists, the hold indicator is shown and
        /// the hook is put back on-hook. If instead a call is ringing, the ringer and caller ID are
        /// started. The softphone must already be set when active or held calls exist.
        /// </summary>
        public ITelephonyDevice Headset
        {
            get { return headset; }
            set
            {
                lock (lockObject)
                {
                    // object.Equals also covers null on either side, so assigning the same
                    // headset, or null twice, changes nothing.
                    if (object.Equals(headset, value)) return;

                    headset = value;
                    redialPending = false;

                    if (headset != null)
                    {
                        var currentCall = calls.FindCall(CallState.OnLocalHold);
                        var callsAreActive = AnyCallsActive();

                        if ((callsAreActive || currentCall != null))
                        {
                            // If the headset cannot be locked, it is left untouched and no status
                            // is requested.
                            if (headset.Lock())
                            {
                                headset.SetHookState(true);
                                softphone.GetActiveCallStatus();

                                if (headset.IsCallOnHoldSupported && currentCall != null)
                                {
                                    headset.SetCallOnHold(true);

                                    // Close call if only active call is call on hold
                                    if (!callsAreActive)
                                    {
                                        headset.SetHookState(false);
                                    }
                                }
                            }
                        }
                        else
                        {
                            var incomingCall = calls.FindCall(CallState.IncomingRing);

                            if (incomingCall != null)
                            {
                                if (headset.Lock())
                                {
                                    headset.SetRinger(true);
                                    SetCallerId(incomingCall.DisplayName, incomingCall.RemotePartyNumber);
                                }
                            }
                        }                     
                    }
                    else
                    {
                        // Removing the headset discards any digits typed on it.
                        currentPhoneKeys = "";
                    }

                    // Presence is only refreshed when both ends exist and presence updates are
                    // enabled.
                    if ((softphone != null) && (headset != null) && SetPresenceEnabled)
                    {
                        softphone.UpdatePresenceBasedOnSoftphoneAvailability();
                    }
                }
            }
        }

        public bool IsDeviceBusy { get; private set; }
        public bool IsDeviceIdleBusy { get; private set; }

        public ISoftphone Softphone
        {
            get { return softphone; }
            set
            {
                lock (lockObject)
                {
                    // Clearing the softphone ends every tracked call locally through
                    // FromSoftphoneCallEnded, which also resets the headset. The IDs are copied
                    // into a list first, so the enumeration of AllCalls is finished before any
                    // call is ended.
                    softphone = value;
                    if (softphone == null)
                    {
                        calls.AllCalls.Select(c => c.CallId).ToList().ForEach(FromSoftphoneCallEnded);
                    }
                }
            }
        }

        public bool SetPresenceEnabled { get; set; }

        /// <summary>
        /// Returns true when any call is in progress, waiting for the softphone to connect or
        /// resume it, or ringing outward. Locally held calls count only when there is no headset or
        /// the headset cannot show hold itself. For example, with a single OnLocalHold call, the
        /// result is false for a headset with hold support and true for one without.
        /// </summary>
        private bool AnyCallsActive()
        {
            var firstCallConnected = calls.FindCall(CallState.InProgress) != null;
            var firstCallLocal = calls.FindCall(CallState.InProgressPending) != null ||
                                 calls.FindCall(CallState.IncomingRingInProgressPending) != null;
            var firstCallRinging = calls.FindCall(CallState.OutgoingRing) != null;
            var firstCallHeld = calls.FindCall(CallState.OnLocalHold) != null;

            if ((headset != null) && headset.IsCallOnHoldSupported)
            {
                // Headset supports call on hold, so we only need to check for a 
                // real call (not one that is on hold)
                if (!firstCallConnected && !firstCallLocal && !firstCallRinging)
                    return false;
                else
                    return true;
            }
            else
            {
                // If call on hold is not supported, we need to consider the onhold call as well
                if (!firstCallConnected && !firstCallLocal && !firstCallRinging && !firstCallHeld)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Runs on a timer thread without taking lockObject. It only closes the on-hook window.
        /// </summary>
        private void OffHookEventWindowExpired(object state)
        {
            offHookEventWindowTimer.Change(Timeout.Infinite, Timeout.Infinite);
            offHookEventWindowOpen = false;
            logger.Write("AVAYAONEXV3: CallManager.OffHookEventWindowExpired - Off-hook event window closed");
        }

        /// <summary>
        /// Fires ON_HOOK_DELAY_MS after being started. The headset is put on-hook only if it is
        /// still locked; otherwise the event is just logged.
        /// </summary>
        private void SetOnHookDelayed(object state)
        {
            onHookTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (headset != null)
            {
                if (headset.IsLocked)
                {
                    logger.Write("AVAYAONEXV3: CallManager.SetOnHookDelayed - Setting hook switch = false delayed");
                    headset.SetHookState(false);
                }
                else
                {
                    logger.Write("AVAYAONEXV3: CallManager.SetOnHookDelayed - SetOnHookDelayed : Device not locked!");
                }
            }
        }

        /// <summary>
        /// Counts one tick each time the timer fires and closes the window once the expected count
        /// is reached; otherwise the timer is re-armed for 500 ms. For example, after three
        /// StartIgnoreOffHookWindow calls, expected is 3. The ticks land at 1500, 2000 and 2500 ms,
        /// and the window closes on the third.
        /// </summary>
        private void IgnoreOffHookWindowTick(object state)
        {
            lock (lockObject)
            {
                if (ignoreOffHookEvent)
                {
                    ignoreOffHookTicks++;
                    if (ignoreOffHookTicks >= expectedIgnoreOffHookTicks)
                    {
                        CancelIgnoreOffHookWindow();

                        logger.Write("AVAYAONEXV3: CallManager.IgnoreOffHookWindowTick - Stopped ignoring Off-hook event.");
                    }
                    else
                    {
                        // Stops the one-shot timer and then re-arms it for one more extension
                        // tick.
                        offHookIgnoreTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        offHookIgnoreTimer.Change(OFF_HOOK_EXTEND_IGNORE_MS, Timeout.Infinite);
                    }
                }
            }
        }

        /// <summary>
        /// The first call opens the window with one expected tick due after 1500 ms. Each further
        /// call while the window is open only raises the expected count, up to the cap, which adds
        /// 500 ms per call. Callers hold lockObject.
        /// </summary>
        private void StartIgnoreOffHookWindow()
        {
            if (!ignoreOffHookEvent)
            {
                logger.Write("AVAYAONEXV3: CallManager.StartIgnoreOffHookWindow - Starting the window ignoring Off-hook event.");
                ignoreOffHookEvent = true;
                ignoreOffHookTicks = 0;
                expectedIgnoreOffHookTicks = 1;

                offHookIgnoreTimer.Change(OFF_HOOK_EVENT_IGNORE_MS, Timeout.Infinite);
            } 
            else
            {
                expectedIgnoreOffHookTicks = Math.Min(expectedIgnoreOffHookTicks + 1, OFF_HOOK_IGNORE_MAX_TICKS);
            }            
        }

        /// <summary>
        /// Stops the timer and resets all ignore state. Called when the echoed off-hook arrives, on
        /// any on-hook, when a new outgoing call starts, and when the last tick runs.
        /// </summary>
        private void CancelIgnoreOffHookWindow()
        {
            offHookIgnoreTimer.Change(Timeout.Infinite, Timeout.Infinite);
            ignoreOffHookEvent = false;
            expectedIgnoreOffHookTicks = 0;
            ignoreOffHookTicks = 0;
        }

        /// <summary>
        /// Copies the typed digits but drops each character that follows a '+'. A skipped '+' still
        /// makes the next character be skipped. For example, "12+34" gives "12+4", and "++5" gives
        /// "+". An empty buffer gives an empty string.
        /// </summary>
        private string SpeedDialCleanup()
        {
            string finalSpeedDialString = "";
            if (currentPhoneKeys.Length > 0)
            {
                bool skipChar = false;
                foreach (char thisChar in currentPhoneKeys)
                {
                    if (skipChar == false)
                        finalSpeedDialString += thisChar.ToString();
                    skipChar = (thisChar == '+');
                }
            }
            return finalSpeedDialString;
        }

        public void SetBusyLight(bool state)
        {
        }

        /// <summary>
        /// Headset and softphone must both be non-null; neither is checked here.
        /// </summary>
        public void FromHeadsetFireAlarm()
        {
            lock (lockObject)
            {
                // Dials the fire alarm number stored in the headset. Nothing happens when the headset
                // returns no number.
                var telephone = headset.GetPhoneNumber(PhoneNumberId.FIRE_ALARM_NUMBER);
                if (!String.IsNullOrEmpty(telephone))
                {
                    softphone.Dial(telephone);
                    softphone.BringInFocus();
                }
            }
        }

        /// <summary>
        /// The flash button swaps calls. An in-progress call, or every call in its conference, is
        /// held when nothing rings and the far end has not held it. Then a ringing call is
        /// answered, or, if no call was in progress, the next held call is resumed. The pending
        /// states wait for softphone confirmation. For example, with A active and B held, only A is
        /// held here; FromSoftphoneCallOnHold resumes B once A's hold is confirmed.
        /// </summary>
        public void FromHeadsetFlash()
        {
            lock (lockObject)
            {
                var currentCall = calls.FindCall(CallState.InProgress);
                var incomingCall = calls.FindCall(CallState.IncomingRing);
                var heldCall = calls.GetNextOnHoldCall();

                try
                {
                    currentPhoneKeys = "";
                    if (currentCall != null && incomingCall == null && !currentCall.OnRemotehold)
                    {                     
                        // Put Call on Hold if a conference call is not active
                        if (string.IsNullOrEmpty(currentCall.ConferenceId))
                        {
                            // Not a conference call
                            softphone.SetCallOnHold(currentCall.CallId);
                            // OnHoldPending tells FromSoftphoneCallOnHold that the hold came from
                            // the headset, so it resumes the next held call.
                            calls.SetCallState(currentCall.CallId, CallState.OnHoldPending);
                        }
                        else
                        {
                            // Look for a conference call
                            foreach (var call in calls.GetConferenceCalls(currentCall.ConferenceId))
                            {
                                softphone.SetCallOnHold(call.CallId);
                                calls.SetCallState(call.CallId, CallState.OnHoldPending);
                            }
                        }
                    }

                    if (incomingCall != null)
                    {
                        softphone.AcceptCall(incomingCall.CallId);
                        // The pending answer becomes InProgress when FromSoftphoneCallInProgress
                        // confirms it.
                        calls.SetCallState(incomingCall.CallId, CallState.IncomingRingInProgressPending);
                    }
                    else if (heldCall != null && currentCall == null)
                    {
                        // Resume Held Call if a conference call is not active
                        if (string.IsNullOrEmpty(heldCall.ConferenceId))
                        {
                            // Not a conference call
                            softphone.ResumeHeldCall(heldCall.CallId);
                            // InProgressPending also makes FromSoftphoneCallEnded resume this call
                            // if another call ends first.
                            calls.SetCallState(heldCall.CallId, CallState.InProgressPending);
                        }
                        else
                        {
                            // Look for a conference call
                            foreach (var call in calls.GetConferenceCalls(heldCall.ConferenceId))
                            {
                                softphone.ResumeHeldCall(call.CallId);
                                calls.SetCallState(call.CallId, CallState.InProgressPending);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Softphone errors are logged and swallowed, and any states set before the
                    // error remain.
                    logger.Write("AVAYAONEXV3: CallManager.FromHeadsetFlash - exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Handles the headset hook switch. Off-hook consumes a pending echo, or answers a ringing
        /// call, or else focuses the softphone and dials any typed digits. On-hook ends every call
        /// that is neither ringing nor locally held. If a call was in progress, it opens the short
        /// window that delays the hook reset. The headset must be non-null when a softphone is set.
        /// </summary>
        public void FromHeadsetHookSwitch(bool offHook)
        {
            lock (lockObject)
            {
                // Recorded before the softphone check, so the echo prediction in the FromSoftphone
                // handlers has the latest state.
                lastHookStateFromHeadset = offHook;

                if (softphone == null)
                    return;

                logger.Write("AVAYAONEXV3: CallManager.FromHeadsetHookSwitch - offHook = " + offHook.ToString());
                // A pending delayed on-hook is stopped so it cannot override the state the user
                // just chose.
                onHookTimer.Change(Timeout.Infinite, Timeout.Infinite);

                if (offHook)
                {
                    offHookEventWindowOpen = false;

                    // An off-hook while the ignore window is open is taken as the headset echoing
                    // this code's own SetHookState(true). It is dropped and the window is closed.
                    if (ignoreOffHookEvent)
                    {
                        logger.Write("AVAYAONEXV3: CallManager.FromHeadsetHookSwitch - Ignoring hook switch = true (offhook) event.");
                        CancelIgnoreOffHookWindow();
                        return;
                    }

                    var incomingCall = calls.FindCall(CallState.IncomingRing);
                    if (incomingCall != null)
                    {
                        // While another call is still finishing, the answer is deferred. The call
                        // is only marked pending, and FromSoftphoneCallEnded accepts it once the
                        // ending completes.
                        if (calls.FindCall(CallState.FinishPending) == null)
                        {
                            softphone.AcceptCall(incomingCall.CallId);
                        }                        
                        calls.SetCallState(incomingCall.CallId, CallState.IncomingRingInProgressPending);
                    }
                    else
                    {
                        // Probes whether the headset can be locked: an unlocked headset is locked
                        // and released at once. If the lock fails, nothing is focused or dialled.
                        if (!headset.IsLocked)
                        {
                            if (!headset.Lock())
                                return;
                            else
                                headset.Unlock();
                        }

                        softphone.BringInFocus();

                        if (currentPhoneKeys != "")
                        {
                            currentPhoneKeys = SpeedDialCleanup();
                            redialNumber = currentPhoneKeys;
                            softphone.Dial(currentPhoneKeys);
                        }
                    }
                }
                else
                {
                    CancelIgnoreOffHookWindow();

                    // Computed before the loop, so calls ended below do not change it.
                    var hasActiveCall = calls.FindCall(CallState.InProgress) != null;

                    logger.Write("AVAYAONEXV3: CallManager.FromHeadsetHookSwitch - Onhook hasActiveCall:" + hasActiveCall.ToString());

                    currentPhoneKeys = "";

                    foreach (ICall thisCall in calls.AllCalls)
                    {
                        logger.Write("AVAYAONEXV3: CallManager.FromHeadsetHookSwitch - Onhook call: " + thisCall.CallId + " " + thisCall.CallState.ToString());

                        // Ringing calls stay ringing and held calls stay held. Every other call is
                        // ended and marked FinishPending until the softphone reports the end.
                        if (thisCall.CallState != CallState.IncomingRing && thisCall.CallState != CallState.OnLocalHold)
                        {
                            logger.Write("AVAYAONEXV3: CallManager.FromHeadsetHookSwitch - Onhook softphone.EndCall: " + thisCall.CallId);
                            softphone.EndCall(thisCall.CallId);
                            calls.SetCallState(thisCall.CallId, CallState.FinishPending);
                        }
                        else if (hasActiveCall)
                        {
                            logger.Write("AVAYAONEXV3: CallManager.FromHeadsetHookSwitch - Onhook Opening off-hook event window");
                            // With the window open, the softphone's end report starts the delayed
                            // on-hook rather than an immediate one.
                            offHookEventWindowOpen = true;
                            offHookEventWindowTimer.Change(OFF_HOOK_EVENT_TIMEOUT_MS, Timeout.Infinite);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The idle-busy flag is stored without the lock. Presence is updated only with a softphone
        /// and with presence updates enabled.
        /// </summary>
        public void FromHeadsetIdleBusyChanged(bool idleBusy)
        {
            IsDeviceIdleBusy = idleBusy;

            if (!(softphone == null)
                && SetPresenceEnabled)
            {
                lock (lockObject)
                {
                    softphone.UpdatePresenceForIdleBusy(idleBusy);
                }
            }
        }

        /// <summary>
        /// Skips the update with no softphone, while the device reports idle-busy, or when busy
        /// with presence updates disabled. A not-busy report is still sent with presence updates
        /// disabled. For example, lineBusy false, SetPresenceEnabled false and IsDeviceIdleBusy
        /// false gives UpdatePresence(false).
        /// </summary>
        public void FromHeadsetLineBusyChanged(bool lineBusy)
        {
            IsDeviceBusy = lineBusy;

            if ((softphone == null) ||
                (lineBusy && !SetPresenceEnabled) ||
                IsDeviceIdleBusy)
            {
                return;
            }

            lock (lockObject)
            {
                softphone.UpdatePresence(lineBusy);
            }
        }

        /// <summary>
        /// Toggles the local mute flag and sends it to the softphone for the in-progress call. Acts
        /// only with a softphone and a locked headset; the headset must be non-null, since it is
        /// read before any check.
        /// </summary>
        public void FromHeadsetMicrophoneMute()
        {
            logger.Write("AVAYAONEXV3: CallManager.FromHeadsetMicrophoneMute - softphone==null:" + (softphone == null).ToString() + " headset.IsLocked=" + headset.IsLocked);
            if (softphone == null)
                return;
            if (!headset.IsLocked)
                return;

            muted = !muted;

            var call = calls.FindCall(CallState.InProgress);
            // "0" is passed when no call is in progress.
            string callID = "0";
            if (call != null)
            {
                callID = call.CallId;
            }

            lock (lockObject)
            {
                softphone.SetMicrophoneMute(callID, muted);
            }
        }

        /// <summary>
        /// On key release, removes the last typed digit; an empty buffer stays empty. Runs without
        /// taking the lock.
        /// </summary>
        public void FromHeadsetPhoneKeyClear(bool keyPressed)
        {
            if (!keyPressed && currentPhoneKeys.Length > 0)
            {
                string newPhoneKeyString = "";

                for (int index = 0; index < (currentPhoneKeys.Length -1); index++)
                    newPhoneKeyString += currentPhoneKeys[index].ToString();
                currentPhoneKeys = newPhoneKeyString;
            }
        }

        /// <summary>
        /// On key release, the digit is appended. If a call is in progress, it is sent to that call
        /// and the buffer is cleared, so digits only build up while no call is active. For example,
        /// "5" then "7" before off-hook leaves "57", which FromHeadsetHookSwitch dials.
        /// </summary>
        public void FromHeadsetPhoneKeyNumber(char key, bool keyPressed)
        {
            lock (lockObject)
            {
                if (!keyPressed)
                {
                    currentPhoneKeys += key.ToString();
                    var call = calls.FindCall(CallState.InProgress);
                    if (call != null)
                    {
                        softphone.SetPhoneKeyNumber(call.CallId, key);
                        currentPhoneKeys = "";
                    }
                }
            }
        }

        /// <summary>
        /// Dials the number last dialled from the headset digits or reported by
        /// FromSoftphoneOutgoingCall. If nothing has been dialled yet, redialNumber is still null
        /// and is passed as is. The lock probe is the same as in FromHeadsetHookSwitch.
        /// </summary>
        public void FromHeadsetRedial()
        {
            if (softphone == null)
                return;
            if (!headset.IsLocked)
            {
                if (!headset.Lock())
                    return;
                else
                    headset.Unlock();
            }

            lock (lockObject)
            {
                softphone.Dial(redialNumber);
            }
        }

        /// <summary>
        /// A ringing call is rejected only while the headset is locked. Otherwise the button ends
        /// every locally held call and marks it FinishPending.
        /// </summary>
        public void FromHeadsetRejectCall()
        {
            lock (lockObject)
            {
                var call = calls.FindCall(CallState.IncomingRing);
                if (call != null && headset.IsLocked)
                {
                    softphone.RejectCall(call.CallId);
                }
                else
                {
                    foreach (var onHoldCall in calls.AllCalls.Where(c => c.CallState == CallState.OnLocalHold))
                    {
                        softphone.EndCall(onHoldCall.CallId);
                        calls.SetCallState(onHoldCall.CallId, CallState.FinishPending);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the ended call and then picks the headset's next state in order. The choices
        /// are: accept a deferred answer, resume a pending resume, show hold with the hook set by
        /// AnyCallsActive, ring for another waiting call, stay off-hook for an active call, delay
        /// the on-hook while the window is open, or go on-hook. The headset is only touched while
        /// it is locked. After the last call, mute is cleared and the headset is unlocked.
        /// </summary>
        public void FromSoftphoneCallEnded(string callId)
        {
            lock (lockObject)
            {
                logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - callId=" + callId);
                try
                {
                    var headsetLocked = false;
                    var call = calls.FindCall(callId);
                    
                    if (call == null)
                    {
                        logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - call not found, returning");
                        return;
                    }
                    
                    logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - callstate: " + call.CallState.ToString());
                    
                    switch (call.CallState)
                    {
                        case CallState.IncomingRing:
                        case CallState.IncomingRingInProgressPending:
                            if (headset != null && headset.IsLocked)
                            {
                                // Remembers that the ended call was ringing on a locked headset,
                                // so a further waiting call can take over the ringer below.
                                headsetLocked = true;
                                headset.SetRinger(false);
                            }
                            break;
                    }

                    calls.EndCall(callId);
                    if (headset != null && headset.IsLocked)
                    {
                        logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - headset:" + headset.Name);

                        // These pending states come from FromHeadsetFlash or
                        // FromHeadsetHookSwitch, where the softphone command was deferred or sent
                        // while this call was still up.
                        var incomingRingInProgressPendingcall = calls.FindCall(CallState.IncomingRingInProgressPending);
                        var inProgressPendingcall = calls.FindCall(CallState.InProgressPending);
                        
                        logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - incomingRingInProgressPendingcall:" + incomingRingInProgressPendingcall + " inProgressPendingcall:" + inProgressPendingcall + " ");

                        if (incomingRingInProgressPendingcall != null)
                        {                            
                            logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - softphone.AcceptCall: " + incomingRingInProgressPendingcall.CallId);
                            softphone.AcceptCall(incomingRingInProgressPendingcall.CallId);
                        }
                        else if (inProgressPendingcall != null)
                        {
                            logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - softphone.ResumeHeldCall: " + inProgressPendingcall.CallId);
                            softphone.ResumeHeldCall(inProgressPendingcall.CallId);
                        }
                        else if (calls.GetNextOnHoldCall() != null)
                        {
                            logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - headset.setcallonhold(true) anycallsactive:" + AnyCallsActive().ToString());

                            headset.SetCallOnHold(true);
                            headset.SetHookState(AnyCallsActive());
                        }
                        else
                        {
                            // Another ringing call is only looked up when the ended call was
                            // ringing. The ringer is then restarted with that caller's ID, since
                            // it was switched off above.
                            var incomingRingCall = (ICall)null;
                            if (headsetLocked)
                            {
                                incomingRingCall = calls.FindCall(CallState.IncomingRing);
                            }

                            if (incomingRingCall != null)
                            {
                                logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - headset.setringer(true)");
                                headset.SetRinger(true);
                                SetCallerId(incomingRingCall.DisplayName, incomingRingCall.RemotePartyNumber);
                            }
                            else if (AnyCallsActive())
                            {
                                logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - headset.sethookstate(true)");
                                headset.SetHookState(true);
                            }
                            else if (offHookEventWindowOpen)
                            {
                                logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded -Starting on-hook timer");
                                onHookTimer.Change(ON_HOOK_DELAY_MS, Timeout.Infinite);
                            }
                            else
                            {
                                logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - headset.sethookstate(false)");
                                headset.SetHookState(false);
                            }

                            logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - headset.setcallonhold(false)");
                            headset.SetCallOnHold(false);
                        }

                        // Unmuting and unlocking happen only once no tracked call is left.
                        if (calls.NumberOfCalls == 0)
                        {
                            headset.SetMicrophoneMuted(false);
                            headset.Unlock();
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallEnded - exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Marks a call InProgress and syncs the headset: off-hook, hold indicator from any locally
        /// held call, ringer, caller ID and mute. Reports for unknown calls are ignored. The ignore
        /// window is started after the try block, so it still opens if a later headset command
        /// throws.
        /// </summary>
        public void FromSoftphoneCallInProgress(string callId)
        {
            lock (lockObject)
            {
                logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallInProgress - callId=" + callId);
                var startIgnore = false;
                try
                {
                    var warmTransfer = false;
                    var call = calls.FindCall(callId);

                    if (null == call)
                    {
                        return;
                    }

                    if(call.OnRemotehold)
                    {
                        // Warm transfer cancel is not reflected in the call state,
                        // so the remote hold flag is cleared when the call is back in progress.
                        call.OnRemotehold = false;
                    }

                    // A call waiting for a hold or an end keeps that state. Otherwise
                    // FromSoftphoneCallOnHold and FromSoftphoneCallEnded would no longer see the
                    // pending state they act on.
                    if (call.CallState == CallState.OnHoldPending ||
                        call.CallState == CallState.FinishPending)
                    {
                        return;
                    }

                    // A delayed on-hook is stopped because a call is connected again.
                    onHookTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    // Flags a call that was ringing, so the ringer is switched off once the call
                    // is connected.
                    if (call.CallState == CallState.IncomingRingInProgressPending ||
                        call.CallState == CallState.IncomingRing)
                    {
                        warmTransfer = true;
                    }

                    calls.SetCallState(call.CallId, CallState.InProgress);
                    if (headset != null && headset.IsLocked)
                    {
                        headset.SetHookState(true);

                        // Determine whether to actually ignore the offhook event next  
                        startIgnore = !lastHookStateFromHeadset &&
                                       calls.Any(CallState.IncomingRing) &&
                                       !calls.Any(CallState.InProgressPending);

                        headset.SetCallOnHold(calls.FindCall(CallState.OnLocalHold) != null);
                        currentPhoneKeys = "";
                        if (warmTransfer)
                        {
                            headset.SetRinger(false);
                        }

                        // Reapplies a mute chosen before this call connected.
                        if (muted)
                        {
                            headset.SetMicrophoneMuted(true);
                        }

                        var inCall = calls.FindCall(CallState.IncomingRing);
                        if (inCall != null)
                        {
                            // Turns the ringer back on for another waiting call, after it may have
                            // been switched off above.
                            headset.SetRinger(true);
                            SetCallerId(inCall.DisplayName, inCall.RemotePartyNumber);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallInProgress - exception: " + e.Message);
                }

                if (startIgnore)
                {
                    StartIgnoreOffHookWindow();
                }
            }
        }

        /// <summary>
        /// Records a confirmed hold. If the headset asked for it through flash and the call is not
        /// in a conference, the next held call is resumed. The held call is then marked OnLocalHold
        /// and the hold indicator is shown. With nothing ringing, the hook stays off-hook when
        /// calls are active; otherwise the delayed on-hook starts. Reports without a headset, or
        /// for unknown or already held calls, are ignored.
        /// </summary>
        public void FromSoftphoneCallOnHold(string callId)
        {
            lock (lockObject)
            {
                logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallOnHold - callId=" + callId);
                try
                {
                    if (headset == null)
                        return;

                    var call = calls.FindCall(callId);
                    if (call == null || call.CallState == CallState.OnLocalHold)
                        return;

                    if (call.CallState == CallState.OnHoldPending)
                    {
                        var heldCall = calls.GetNextOnHoldCall();
                        if (heldCall != null)
                        {
                            // Resume next held call if call not conference call.
                            if (string.IsNullOrEmpty(call.ConferenceId))
                            {
                                softphone.ResumeHeldCall(heldCall.CallId);
                                calls.SetCallState(heldCall.CallId, CallState.InProgressPending);
                                headset.SetHookState(true);
                                headset.SetCallOnHold(false);
                            }
                        }
                        calls.SetCallState(call.CallId, CallState.OnLocalHold);
                    }

                    // Read before the state changes below, so it tells whether the call was still
                    // ringing when it was held.
                    var incomingRingCall = (call.CallState == CallState.IncomingRing);
                    headset.SetCallOnHold(true);
                    calls.SetCallState(call.CallId, CallState.OnLocalHold);

                    var ringingCall = calls.FindCall(CallState.IncomingRing);
                    if (ringingCall == null)
                    {
                        if (AnyCallsActive())
                        {
                            headset.SetHookState(true);
                        }
                        else
                        {
                            logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallOnHold - Starting on-hook timer");
                            onHookTimer.Change(ON_HOOK_DELAY_MS, Timeout.Infinite);
                        }
                    }

                    if (incomingRingCall)
                    {
                        headset.SetRinger(false);
                    }

                    // When redialPending is set and no other hold is pending, the typed digits are
                    // dialled and kept for redial.
                    if (redialPending && calls.FindCall(CallState.OnHoldPending) == null)
                    {
                        redialPending = false;
                        redialNumber = currentPhoneKeys;
                        softphone.Dial(currentPhoneKeys);
                    }
                }
                catch (Exception e)
                {
                    logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneCallOnHold - exception: " + e.Message);
                }
            }
        }

        public void FromSoftphoneCallResumed(string callId)
        {
        }

        /// <summary>
        /// Tracks a new ringing call. Nothing happens without a headset, for a known call ID, or
        /// when the headset cannot be locked. The ringer and caller ID are started only for the
        /// first ringing call. A second waiting call is tracked silently; its caller ID is shown
        /// when the first is answered or ends.
        /// </summary>
        public void FromSoftphoneIncomingCall(string callId, string callerId, string conferenceId = null, string remotePartyNumber = null)
        {
            lock (lockObject)
            {
                logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneIncomingCall - callId= " + callId);
                try
                {
                    if (headset == null) return;

                    var call = calls.FindCall(callId);
                    if (call != null) return;

                    if (!headset.Lock())
                    {
                        logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneIncomingCall - Unable to lock headset");
                        return;
                    }

                    if (calls.FindCall(CallState.IncomingRing) == null)
                    {
                        headset.SetRinger(true);
                        SetCallerId(callerId, remotePartyNumber);
                    }

                    calls.PlaceCall(callId, CallState.IncomingRing, CallDirection.IncomingCall, callerId, conferenceId, remotePartyNumber);
                    logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneIncomingCall - accepting call " + callId);
                }
                catch (Exception e)
                {
                    logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneIncomingCall - exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The flag is stored even when nothing is forwarded, so FromSoftphoneCallInProgress can
        /// apply it to the next connected call.
        /// </summary>
        public void FromSoftphoneMicrophoneMute(bool mute)
        {
            lock (lockObject)
            {
                muted = mute;
                if (calls.NumberOfCalls == 0 || headset == null || !headset.IsLocked)
                    return;

                headset.SetMicrophoneMuted(mute);
            }
        }

        /// <summary>
        /// Tracks a call placed from the softphone and puts the headset off-hook. The called number
        /// is kept for redial even without a headset. A known call ID, no headset or a failed lock
        /// stops the handler before the call is tracked.
        /// </summary>
        public void FromSoftphoneOutgoingCall(string callId, string calledNumber)
        {
            lock (lockObject)
            {
                logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneOutgoingCall - callId = " + callId);
                try
                {
                    redialNumber = calledNumber;

                    if (headset == null) return;

                    var call = calls.FindCall(callId);
                    if (call != null) return;

                    // A delayed on-hook and an open ignore window from an earlier call are
                    // cancelled before the new call starts.
                    onHookTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    CancelIgnoreOffHookWindow();

                    if (!headset.Lock())
                        return;

                    calls.PlaceCall(callId, CallState.OutgoingRing, CallDirection.OutgoingCall, calledNumber, null, null);
                    logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneOutgoingCall - placing call " + callId);


                    // Determine whether Set Hook State(true) might generate an off-hook event
                    // that which exposes weird behavior
                    // So it can be used to start the off-hook event ignore window.
                    if (!lastHookStateFromHeadset && calls.Any(CallState.IncomingRing))
                    {
                        // Opened before SetHookState(true), so an off-hook event it causes finds
                        // the window already open.
                        StartIgnoreOffHookWindow();
                    }

                    headset.SetHookState(true);
                }
                catch (Exception e)
                {
                    logger.Write("AVAYAONEXV3: CallManager.FromSoftphoneOutgoingCall - exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Prefers the display name over the number and sends an empty string when both are
        /// missing. It does nothing when the headset has no caller ID support. It does not take the
        /// lock and needs a non-null headset.
        /// </summary>
        public void SetCallerId(string remotePartyName, string remotePartyNumber)
        {
            logger.Write("AVAYAONEXV3: CallManager.SetCallerId ");
            if (headset.IsCallerIdSupported)
            {
                string callerId = string.Empty;

                if (!String.IsNullOrEmpty(remotePartyName))
                {
                    callerId = remotePartyName;
                }
                else if(!string.IsNullOrEmpty(remotePartyNumber))
                {
                    callerId = remotePartyNumber;
                }

                logger.Write("AVAYAONEXV3: CallManager.SetCallerId - set callerId to '" + callerId + "'");

                headset.SetCallerId(callerId);
            }
        }
    }
}
