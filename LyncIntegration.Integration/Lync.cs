/*
 * Links the signed-in desktop Lync client's presence to the headset line state that CallManager
 * tracks. Connect starts a ping timer that calls Reconnect every 10 seconds until a usable client
 * is found. Reconnect then stops polling, registers this object with CallManager, subscribes to
 * client events asynchronously and reconciles presence. Flags and saved availabilities are read
 * and written by timer callbacks, session and power events, and SDK events, which can run on
 * different threads. Sign-out or suspend saves the current availability and unhooks the client,
 * and the next sign-in uses those saved values to decide whether to publish Free again. Jack
 * connect and disconnect resume a held call, or transfer the active call to the user's work or
 * home endpoint and hold it when neither exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Lync.Controls;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Conversation.AudioVideo;
using Microsoft.Win32;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Collections.Generic;
using System.Linq;
using Utility = Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using ContactAvailability = Microsoft.Lync.Controls.ContactAvailability;

namespace LyncIntegration.Integration
{
    /// <summary>
    /// CallManager receives this instance through SetSoftphone once a client is found, and receives
    /// null again while none is available.
    /// </summary>
    internal class Lync : ISoftphone, IDisposable
    {
        #region Variables

        /// <summary>
        /// Action code passed to SystemParametersInfo in IsScreenSaverRunning, which fills a bool
        /// by reference.
        /// </summary>
        private const uint SCREENSAVER_RUNNING = 0x0072;

        /// <summary>
        /// Reconnect runs at this period only while no usable client is held; it stops the timer on
        /// success, and LyncDisconnected arms it again.
        /// </summary>
        private const int LYNC_PING_INTERVAL_MS = 10000;
        /// <summary>
        /// Used as a blocking sleep before presence is re-read, and as the first delay of
        /// awayCheckTimer, whose callback disarms the timer on its first run.
        /// </summary>
        private const int AWAY_CHECK_INTERVAL_MS = 1000;
        /// <summary>
        /// IsSystemIdle needs strictly more than this much time since the last input: 5001 ms
        /// counts as idle, 5000 ms does not.
        /// </summary>
        private const int THRESHOLD_TIME_DELAY_MS = 5000;
        /// <summary>
        /// Delay after an audio/video call disconnects before the device line state is applied to
        /// presence again.
        /// </summary>
        private const int WAIT_FOR_LINEBUSY_INTERVAL_MS = 2000;

        /// <summary>
        /// Compared with currentActivity.ToLower(), so an activity of "Away" in any letter case
        /// matches.
        /// </summary>
        private const String ACTIVITY_AWAY = "away";
        /// <summary>
        /// Connect reads ProductVersion from here. Registry.GetValue returns null when the key is
        /// absent, so GetLyncVersion can return null.
        /// </summary>
        private const String LYNC_VERSION_REGISTRY_KEY = @"HKEY_CURRENT_USER\Software\Microsoft\Communicator";
        /// <summary>
        /// Matched with Contains against the current activity; while it matches, lock and unlock
        /// leave presence alone.
        /// </summary>
        private const String ACTIVITY_IN_A_MEETING = "In a meeting";
        /// <summary>
        /// Activity id published together with Busy while CallManager reports the device busy.
        /// </summary>
        private const String ACTIVITY_IN_A_CALL = "on-the-phone";

        /// <summary>
        /// Status text passed to statusMessageDelegate while no signed-in client is held.
        /// </summary>
        public const string NOTCONNECTED = "Make sure {0} is running and you are logged in";
        public const string CONNECTED = "Connected";

        private string lyncVersion = string.Empty;
        /// <summary>
        /// Last activity string read from the client. Reconnect, unlock and each availability
        /// change refresh it.
        /// </summary>
        private string currentActivity = string.Empty;

        /// <summary>
        /// Shared CallManager instance; it drives the busy light and reports whether the device is
        /// busy or idle-busy.
        /// </summary>
        private readonly CallManager callManager;

        /// <summary>
        /// Not None only while this class has moved presence from Free to Busy and owes a restore;
        /// each restore path sets it back to None.
        /// </summary>
        private ContactAvailability lyncPreviousPresence;
        /// <summary>
        /// Captured on lock only for Busy, BusyIdle, DoNotDisturb or Free, and cleared on every
        /// unlock.
        /// </summary>
        private ContactAvailability lyncStateBeforeScreenLock;
        /// <summary>
        /// Availability seen at the previous update. ContactInformationChanged compares the new
        /// availability with it before overwriting it at the end.
        /// </summary>
        private ContactAvailability lyncCurrentAvailabilty;
        /// <summary>
        /// Saved by LyncClientStateChanged on sign-out and read by ResetLyncPresenceOnSignedIn;
        /// None means nothing is waiting to be restored.
        /// </summary>
        private ContactAvailability lyncStateBeforeSignOut;
        /// <summary>
        /// Saved on suspend; the sign-in reset checks it alongside the sign-out snapshot.
        /// </summary>
        private ContactAvailability lyncStateBeforePowerModeChange;
        /// <summary>
        /// lyncPreviousPresence at sign-out; a non-None value lets the sign-in reset publish Free.
        /// </summary>
        private ContactAvailability lyncPreviousStateBeforeSignout;
        /// <summary>
        /// lyncPreviousPresence at suspend, with the same role for the sign-in reset.
        /// </summary>
        private ContactAvailability lyncPreviousStateBeforePowerModeChange;

        private bool isScreenLocked;
        /// <summary>
        /// Last line state passed to UpdatePresence; suspend and a successful sign-in restore clear
        /// it.
        /// </summary>
        private bool isLineBusy;
        /// <summary>
        /// Set while a Lync audio/video call is joining or connecting, and cleared on its
        /// disconnect or on client disconnect; while set, device-driven presence changes are
        /// skipped.
        /// </summary>
        private bool isLyncOnActiveCall;
        private bool isPowerModeChanged;
        /// <summary>
        /// Set when the client went Away from a busy-like state during screen saver or idle with
        /// the line busy; the restore paths then publish Free and clear it.
        /// </summary>
        private bool isAwayDueToSystemIdle;
        /// <summary>
        /// Last value given to UpdatePresenceForIdleBusy while a client was held.
        /// </summary>
        private bool isIdleBusy;

        /// <summary>
        /// All three timers are created disarmed in Connect; the line-busy and away-check callbacks
        /// disarm their own timer first, so each arm fires once.
        /// </summary>
        private Timer lyncPingTimer;
        private Timer waitForLineBusyTimer;
        private Timer awayCheckTimer;

        /// <summary>
        /// Null while no usable client is held; Reconnect assigns it and LyncDisconnected sets it
        /// back to null.
        /// </summary>
        private LyncClient lyncClient;

        private readonly UpdateStatusMessageDelegate statusMessageDelegate;
        /// <summary>
        /// Invoked with BeginInvoke, so subscribing and unsubscribing client events runs on a
        /// thread-pool thread, apart from the caller.
        /// </summary>
        private readonly LyncConnectedEventDelegate lyncConnectedEventDelegate;
        private readonly LyncDisconnectedEventDelegate lyncDisconnectedEventDelegate;

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// The SystemEvents subscriptions are static and stay in place until Disconnect removes
        /// them, so session and power events reach this object from construction on.
        /// </summary>
        public Lync(UpdateStatusMessageDelegate statusMessageDelegate)
        {
            this.statusMessageDelegate = statusMessageDelegate;

            callManager = CallManager.Instance;

            lyncConnectedEventDelegate = LyncAvailable;
            lyncDisconnectedEventDelegate = LyncDisconnected;
            SystemEvents.SessionSwitch += SystemEventsSessionSwitch;
            SystemEvents.PowerModeChanged += SystemEventPowerModeChanged;
        }

        #endregion

        #region PUBLIC METHODS

        public void Connect()
        {
            // Shown until the first successful Reconnect replaces it with CONNECTED.
            statusMessageDelegate(NOTCONNECTED);
            // Due time and period of Infinite keep each timer idle until Change arms it.
            lyncPingTimer = new Timer(Reconnect, null, Timeout.Infinite, Timeout.Infinite);
            awayCheckTimer = new Timer(CheckForAwayOnScreenUnlock, null, Timeout.Infinite, Timeout.Infinite);
            lyncVersion = (string)Registry.GetValue(LYNC_VERSION_REGISTRY_KEY, "ProductVersion", null);
            waitForLineBusyTimer = new Timer(UpdateLyncPresenceOnLineBusy, null, Timeout.Infinite, Timeout.Infinite);
            // First reconnect attempt after 10 seconds, then every 10 seconds until Reconnect
            // stops the timer.
            lyncPingTimer.Change(LYNC_PING_INTERVAL_MS, LYNC_PING_INTERVAL_MS);
        }

        public string GetLyncVersion()
        {
            return lyncVersion;
        }

        /// <summary>
        /// Substring match on the active audio device name: "Headset" matches "USB Headset 2". The
        /// method returns false with no client or an empty device name.
        /// </summary>
        public bool IsActiveDevice(string name)
        {
            if (lyncClient == null)
                return false;

            var audioDevice = lyncClient.DeviceManager.ActiveAudioDevice;
            return !string.IsNullOrEmpty(audioDevice.Name) && audioDevice.Name.Contains(name);
        }

        /// <summary>
        /// Applies the device line state to presence. A busy line promotes Free to Busy and records
        /// Free so it can be undone; Away or DoNotDisturb are left alone. An idle line undoes only
        /// when something is owed or idle-away was flagged.
        /// </summary>
        public void UpdatePresence(bool inActiveCall)
        {
            // Stored before any early return, so lock, unlock and change handlers see the latest
            // line state even while a Lync call is active.
            isLineBusy = inActiveCall;
            // Blocks the calling thread for 1 second before presence is read.
            Thread.Sleep(AWAY_CHECK_INTERVAL_MS);

            // A Lync call of its own owns presence, so device state is not applied.
            if (isLyncOnActiveCall)
            {
                return;
            }

            if (inActiveCall)
            {
                var presence = GetPresenceFromLync();

                // Only a Free presence is promoted; the remembered Free marks that this class owes
                // a restore.
                if (presence == ContactAvailability.Free)
                {
                    lyncPreviousPresence = presence;
                    SetPresence(ContactAvailability.Busy);
                }
            }
            else
            {
                // Example: with nothing owed and no idle-away flag, the user chose the current
                // presence, so it is kept.
                if (lyncPreviousPresence == ContactAvailability.None && !isAwayDueToSystemIdle)
                    return;

                var currentPresence = GetPresenceFromLync();
                switch (currentPresence)
                {
                    case ContactAvailability.Busy:
                    case ContactAvailability.BusyIdle:
                    case ContactAvailability.DoNotDisturb:
                        // Any busy-like presence, including DoNotDisturb, drops to Free here.
                        SetPresence(ContactAvailability.Free);
                        isAwayDueToSystemIdle = false;
                        break;
                    default:
                        // Other states, such as Away, are re-published as Away while the screen is
                        // locked.
                        if (isScreenLocked)
                            SetPresence(ContactAvailability.Away);
                        break;
                }

                // Cleared on every path that reaches here, so the owed restore is consumed once.
                lyncPreviousPresence = ContactAvailability.None;
            }
        }
        /* This function is used for updating Lync presence on Idle busy. */

        public void UpdatePresenceForIdleBusy(bool idleBusy)
        {
            // With no client, the flag is not recorded and keeps its previous value.
            if (lyncClient == null)
                return;
            
            isIdleBusy = idleBusy;

            // Works like UpdatePresence without the sleep, the active-call check or the
            // lyncPreviousPresence record, so turning idle-busy off drops any busy-like presence
            // to Free.
            if (isIdleBusy)
            {
                var presence = GetPresenceFromLync();

                if (presence == ContactAvailability.Free)
                {
                    SetPresence(ContactAvailability.Busy);
                }
            }
            else
            {
                var currentPresence = GetPresenceFromLync();
                switch (currentPresence)
                {
                    case ContactAvailability.Busy:
                    case ContactAvailability.BusyIdle:
                    case ContactAvailability.DoNotDisturb:
                        SetPresence(ContactAvailability.Free);
                        break;
                    default:
                        if (isScreenLocked)
                            SetPresence(ContactAvailability.Away);
                        break;
                }
            }
        }

        /// <summary>
        /// Can only switch the busy light on: the cached availability must be busy-like and no Lync
        /// call active. Exceptions are logged and swallowed.
        /// </summary>
        public void UpdatePresenceBasedOnSoftphoneAvailability()
        {
            try
            {
                if (lyncCurrentAvailabilty == ContactAvailability.Busy ||
                    lyncCurrentAvailabilty == ContactAvailability.BusyIdle ||
                    lyncCurrentAvailabilty == ContactAvailability.DoNotDisturb)
                {
                    if (!isLyncOnActiveCall)
                    {
                        callManager.SetBusyLight(true);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Write("LYNC UpdateLyncPresenceForBasedOnAvailability - Set busy light:" + exception.Message);
            }
        }

        public void Disconnect()
        {
            // Publishes Free first, if this class had made presence busy, while the client
            // reference is still held.
            ResetLyncPresence();

            SystemEvents.SessionSwitch -= SystemEventsSessionSwitch;
            SystemEvents.PowerModeChanged -= SystemEventPowerModeChanged;

            // The SDK's client outlives this object, so its events are unhooked before Dispose.
            if (lyncClient != null)
            {
                // Also sets lyncClient to null and arms the ping timer again, so Reconnect can
                // keep polling until Dispose stops the timers.
                LyncDisconnected();
            }
        }
        #endregion

        #region PRIVATE EVENT METHODS

        /// <summary>
        /// Runs on a thread-pool thread through BeginInvoke from Reconnect, reading whatever
        /// lyncClient holds at that moment.
        /// </summary>
        private void LyncAvailable()
        {
            lyncClient.StateChanged += LyncClientStateChanged;
            lyncClient.ConversationManager.ConversationAdded += ConversationManagerConversationAdded;
            lyncClient.Self.Contact.ContactInformationChanged += ContactInformationChanged;
        }

        private void LyncDisconnected()
        {
            // Cleared here because conversation events from the old client no longer arrive to
            // clear it.
            isLyncOnActiveCall = false;
            lyncClient.StateChanged -= LyncClientStateChanged;
            lyncClient.ConversationManager.ConversationAdded -= ConversationManagerConversationAdded;
            // Self.Contact can be null once the client has signed out, so unhooking it is guarded.
            if (lyncClient.Self.Contact != null)
            {
                lyncClient.Self.Contact.ContactInformationChanged -= ContactInformationChanged;
            }
            lyncClient = null;
            // Arms polling again: Reconnect tries every 10 seconds until a client is signed in.
            lyncPingTimer.Change(LYNC_PING_INTERVAL_MS, LYNC_PING_INTERVAL_MS);
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Runs 1 second after an unlock that did not set Busy. If the cached availability is still
        /// Away, it publishes Free and clears the idle-away flag; it always clears the owed
        /// restore.
        /// </summary>
        private void CheckForAwayOnScreenUnlock(object state)
        {
            try
            {
                // Disarms first, so the callback runs once per arm even when later steps throw.
                awayCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);
                if (lyncCurrentAvailabilty == ContactAvailability.Away)
                {
                    SetPresence(ContactAvailability.Free);
                    isAwayDueToSystemIdle = false;
                }
                lyncPreviousPresence = ContactAvailability.None;
            }
            catch (Exception exception)
            {
                Logger.Write(string.Format("LYNC Got an exception in Lync.CheckForAwayOnScreenUnlock: {0}", exception.Message));
            }
        }

        /// <summary>
        /// Ping-timer callback. On success it seeds the caches, may turn on the busy light,
        /// registers this object, subscribes to events and reconciles presence. On failure it
        /// reports not connected and keeps polling.
        /// </summary>
        private void Reconnect(object state)
        {
            try
            {
                lyncClient = GetLync();
                if (lyncClient != null)
                {
                    // Stops polling only once a usable client is held; if a later step throws, the
                    // catch below logs it and the timer stays stopped.
                    lyncPingTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    // Seeds the caches so the first ContactInformationChanged has values to
                    // compare against.
                    lyncCurrentAvailabilty = GetPresenceFromLync();
                    currentActivity = GetActivityFromLync();

                    if (lyncCurrentAvailabilty == ContactAvailability.Busy ||
                        lyncCurrentAvailabilty == ContactAvailability.BusyIdle ||
                        lyncCurrentAvailabilty == ContactAvailability.DoNotDisturb)
                    {
                        // The light is turned on only for idle-busy and when the activity differs
                        // from the literal "In a call".
                        if (currentActivity != "In a call" && isIdleBusy)
                        {
                            callManager.SetBusyLight(true);
                        }
                    }

                    callManager.SetSoftphone(this);
                    statusMessageDelegate(CONNECTED);
                    // Subscription runs asynchronously, so it can complete after the presence
                    // reconciliation below starts.
                    lyncConnectedEventDelegate.BeginInvoke(null, null);

                    // Runs on this timer thread, including its 1-second sleep.
                    UpdateLyncPresenceOnSignedIn();
                }
                else
                {
                    callManager.SetSoftphone(null);
                    statusMessageDelegate(NOTCONNECTED);
                }
            }
            catch (Exception exception)
            {
                Logger.Write(string.Format("LYNC Got an exception in Lync.Reconnect: {0}", exception.Message));
            }
        }

        /// <summary>
        /// Returns None with no client, no Self or contact, or a client state counted as
        /// unavailable; callers' switch defaults treat None as nothing to act on.
        /// </summary>
        private ContactAvailability GetPresenceFromLync()
        {
            if(lyncClient != null && lyncClient.Self != null && IsLyncAvailable(lyncClient))
            {
                var contact = lyncClient.Self.Contact;
                if (contact != null)
                {
                    return (ContactAvailability)contact.GetContactInformation(ContactInformationType.Availability);
                }
            }
            return ContactAvailability.None;
        }

        /// <summary>
        /// Unlike GetPresenceFromLync, this does not check the client state before reading.
        /// </summary>
        private string GetActivityFromLync()
        {
            
            if(lyncClient != null && lyncClient.Self != null)
            {
                var contact = lyncClient.Self.Contact;
                if(contact != null)
                {
                    return (string)contact.GetContactInformation(ContactInformationType.Activity);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Publishes the availability, plus an activity id when going Busy or going Away while
        /// locked. The publish is begun with no callback, so its completion and later errors are
        /// not observed here.
        /// </summary>
        private void SetPresence(ContactAvailability newState)
        {
            if (lyncClient != null && lyncClient.Self != null)
            {
                var updatedInformation =
                    new Dictionary<PublishableContactInformationType, object>
                            {
                                {PublishableContactInformationType.Availability, newState}
                            };

                // Busy from a headset call gets the on-the-phone activity; idle-busy clears the
                // activity. If the device reports both, the on-the-phone activity is used.
                if (newState == ContactAvailability.Busy)
                {
                    // Device busy is checked first, so a device that is both busy and idle-busy
                    // gets the on-the-phone activity.
                    if (callManager.IsDeviceBusy)
                    {
                        updatedInformation.Add(PublishableContactInformationType.ActivityId,ACTIVITY_IN_A_CALL);
                    }
                    else if (callManager.IsDeviceIdleBusy)
                    {
                        updatedInformation.Add(PublishableContactInformationType.ActivityId, "");
                    }
                }
                else if (isScreenLocked && newState == ContactAvailability.Away)
                {
                    // Going Away while locked clears any activity, such as on-the-phone, left from
                    // an earlier Busy.
                    updatedInformation.Add(PublishableContactInformationType.ActivityId, string.Empty);
                }

                // State passed with the asynchronous publish; no callback reads it.
                var state = new object[] { lyncClient.Self };

                //Sometimes the Lync client throws InvalidState exception when we try to 
                //set Lync client's state to Away. Exception occurs when client status 
                //is "In an AppShared Meeting", Call ends and client becomes "Busy"(meeting might be inactive). Now
                //when we try to set status to "Away" we see the exception
                try
                {
                    lyncClient.Self.BeginPublishContactInformation(updatedInformation, null, state);
                }
                catch (InvalidStateException)
                {

                }

            }
        }

        /// <summary>
        /// Returns null when no client process is found or its state counts as unavailable; other
        /// exceptions propagate to Reconnect's catch.
        /// </summary>
        private LyncClient GetLync()
        {

            LyncClient lync;
            try
            {
                lync = LyncClient.GetClient();
                if (!IsLyncAvailable(lync))
                {
                    lync = null;
                }
            }
            catch (ClientNotFoundException)
            {
                lync = null;
            }

            return lync;
        }

        /// <summary>
        /// A null client is unavailable; any state other than SigningOut, SignedOut, SigningIn or
        /// Invalid counts as usable, including SignedIn.
        /// </summary>
        private bool IsLyncAvailable(LyncClient lync)
        {
            var retVal = false;

            if (lync != null)
            {
                retVal = lync.State != ClientState.SigningOut
                      && lync.State != ClientState.SignedOut
                      && lync.State != ClientState.SigningIn
                      && lync.State != ClientState.Invalid;
            }

            return retVal;
        }

   
        /// <summary>
        /// Called from Disconnect. It acts only when this class owes a restore: a busy-like
        /// presence goes back to Free and the debt is cleared; for any other presence the debt
        /// stays recorded.
        /// </summary>
        private void ResetLyncPresence()
        {
            var currentPresence = GetPresenceFromLync();
            if (lyncPreviousPresence != ContactAvailability.None)
            {
                switch (currentPresence)
                {
                    case ContactAvailability.Busy:
                    case ContactAvailability.BusyIdle:
                    case ContactAvailability.DoNotDisturb:
                        SetPresence(ContactAvailability.Free);
                        lyncPreviousPresence = ContactAvailability.None;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Idle time is Environment.TickCount minus the last-input tick, both in milliseconds.
        /// Example: 100000 - 94000 = 6000 &gt; 5000, so the system counts as idle. If
        /// GetLastInputInfo fails, idle stays 0 and the result is false.
        /// </summary>
        private bool IsSystemIdle()
        {
            var idle = 0;
            var lastInput = new Win32API.LASTINPUTINFO { cbSize = 0, dwTime = 0 };
            var tickCount = Environment.TickCount;
            // GetLastInputInfo requires cbSize to hold the structure size before the call.
            lastInput.cbSize = (uint) Marshal.SizeOf(lastInput);
            lastInput.dwTime = 0;
            if (Win32API.GetLastInputInfo(ref lastInput))
            {
                var lastInputTick = (int) lastInput.dwTime;
                idle = tickCount - lastInputTick;
            }
            return idle > THRESHOLD_TIME_DELAY_MS;
        }

        /// <summary>
        /// waitForLineBusyTimer callback 2 seconds after a Lync call ends; isLyncOnActiveCall is
        /// already false, so the last device line state is applied again.
        /// </summary>
        private void UpdateLyncPresenceOnLineBusy(object state)
        {
            try
            {
                // Disarmed first, so one disconnect produces one update.
                waitForLineBusyTimer.Change(Timeout.Infinite, Timeout.Infinite);
                UpdatePresence(isLineBusy);
            }
            catch (Exception exception)
            {            
                Logger.Write(string.Format("LYNC Got an exception in Lync.UpdateLyncPresenceOnLineBusy: {0}", exception.Message));
            }
        }

        /// <summary>
        /// Reconciles presence after sign-in. Resuming from suspend takes its own path and clears
        /// the suspend flag. Otherwise a busy or idle-busy device promotes Free to Busy, or the
        /// saved sign-out state is restored.
        /// </summary>
        private void UpdateLyncPresenceOnSignedIn()
        {
            // Waits 1 second before reading presence.
            Thread.Sleep(AWAY_CHECK_INTERVAL_MS);

            var presence = GetPresenceFromLync();

            if (isPowerModeChanged)
            {
                // After suspend, an idle-busy device with presence still Busy has its busy light
                // updated through CallManager before the reset.
                if (callManager.IsDeviceIdleBusy && presence == ContactAvailability.Busy)
                {
                    callManager.UpdateBusyLightStateOnPowerModeChange();
                }
                ResetLyncPresenceOnSignedIn();
                isPowerModeChanged = false;
                return;
            }

            if (callManager.IsDeviceBusy || callManager.IsDeviceIdleBusy)
            {
                if (presence == ContactAvailability.Free)
                {
                    lyncPreviousPresence = presence;
                    SetPresence(ContactAvailability.Busy);
                }
            }
            else
            {
                ResetLyncPresenceOnSignedIn();
            }
        }

        /// <summary>
        /// First block runs only if a sign-out or suspend snapshot shows this class owed a restore.
        /// When the saved availability was busy-like or idle-away was flagged, it publishes Free
        /// and clears every snapshot and flag. Example: saved previous Free and sign-out Busy lead
        /// to Free.
        /// </summary>
        private void ResetLyncPresenceOnSignedIn()
        {

            if ((lyncPreviousStateBeforePowerModeChange != ContactAvailability.None) || (lyncPreviousStateBeforeSignout != ContactAvailability.None))
            {
                if (lyncStateBeforeSignOut == ContactAvailability.Busy ||
                        lyncStateBeforeSignOut == ContactAvailability.BusyIdle ||
                        lyncStateBeforeSignOut == ContactAvailability.DoNotDisturb ||
                        lyncStateBeforePowerModeChange == ContactAvailability.Busy ||
                        lyncStateBeforePowerModeChange == ContactAvailability.BusyIdle ||
                        lyncStateBeforePowerModeChange == ContactAvailability.DoNotDisturb ||
                        isAwayDueToSystemIdle)
                {
                    SetPresence(ContactAvailability.Free);
                    lyncStateBeforePowerModeChange = ContactAvailability.None;
                    lyncStateBeforeSignOut = ContactAvailability.None;
                    lyncPreviousStateBeforeSignout = ContactAvailability.None;
                    lyncPreviousStateBeforePowerModeChange = ContactAvailability.None;
                    lyncPreviousPresence = ContactAvailability.None;
                    isAwayDueToSystemIdle = false;
                    isLineBusy = false;
                }
            }
            // Handles busy set by idle-busy: a busy-like sign-out state with idle-busy on
            // publishes Free and clears both.
            if((lyncStateBeforeSignOut == ContactAvailability.Busy ||
                        lyncStateBeforeSignOut == ContactAvailability.BusyIdle ||
                        lyncStateBeforeSignOut == ContactAvailability.DoNotDisturb))
            {
                if(isIdleBusy)
                {
                    SetPresence(ContactAvailability.Free);
                    lyncStateBeforeSignOut = ContactAvailability.None;
                    isIdleBusy = false;
                }
            }     
        }

        /// <summary>
        /// Returns whatever SystemParametersInfo wrote; it stays false if nothing was written.
        /// </summary>
        private bool IsScreenSaverRunning()
        {
            var isScreenSaverRunning = false;
            Win32API.SystemParametersInfo(SCREENSAVER_RUNNING, 0, ref isScreenSaverRunning, 0);
            return isScreenSaverRunning;
        }

        /// <summary>
        /// Lock records a lock-time availability and may set Away; unlock may restore Busy or
        /// schedule the Away check. Other switch reasons are ignored.
        /// </summary>
        private void SystemEventsSessionSwitch(object sender, SessionSwitchEventArgs e)
        {

            var reason = e.Reason;
            switch (reason)
            {
                case SessionSwitchReason.SessionLock:
                    isScreenLocked = true;
                    var presence = GetPresenceFromLync();

                    switch (presence)
                    {
                        case ContactAvailability.Busy:
                        case ContactAvailability.BusyIdle:
                        case ContactAvailability.DoNotDisturb:
                        case ContactAvailability.Free:
                            lyncStateBeforeScreenLock = presence;
                            // Away is published only while the device line is busy, no Lync call
                            // is active and the activity is not a meeting.
                            if (!isLyncOnActiveCall && isLineBusy && !currentActivity.Contains(ACTIVITY_IN_A_MEETING))
                                SetPresence(ContactAvailability.Away);
                            break;
                    }
                    break;

                case SessionSwitchReason.SessionUnlock:
                    // During a Lync call, unlock only clears the lock state below.
                    if (!isLyncOnActiveCall)
                    {                
                        if (lyncStateBeforeScreenLock == ContactAvailability.Busy ||
                            lyncStateBeforeScreenLock == ContactAvailability.BusyIdle ||
                            lyncStateBeforeScreenLock == ContactAvailability.DoNotDisturb ||
                            lyncStateBeforeScreenLock == ContactAvailability.Free || isAwayDueToSystemIdle)
                        {
                            // For idle-busy with Free before the lock, the busy light is turned
                            // off first.
                            if (isIdleBusy && lyncStateBeforeScreenLock == ContactAvailability.Free)
                            {
                                callManager.SetBusyLight(false);
                            }
                            // Blocks this event thread for 1 second, then re-reads the activity
                            // before deciding.
                            Thread.Sleep(AWAY_CHECK_INTERVAL_MS);
                            currentActivity = GetActivityFromLync();
                            if (isLineBusy && !currentActivity.Contains(ACTIVITY_IN_A_MEETING))
                            {
                                // Marks Free as owed so a later idle line can undo this Busy.
                                lyncPreviousPresence = ContactAvailability.Free;
                                SetPresence(ContactAvailability.Busy);
                            }
                            else
                            {
                                // The away check fires after 1 second and disarms itself, so it
                                // runs once.
                                awayCheckTimer.Change(AWAY_CHECK_INTERVAL_MS, AWAY_CHECK_INTERVAL_MS);
                            }
                        }
                    }
                    // Runs on every unlock, including during a Lync call.
                    lyncStateBeforeScreenLock = ContactAvailability.None;
                    isScreenLocked = false;
                    break;
            }
        }

        /// <summary>
        /// Hooks the audio/video modality of each new conversation, so its call state drives
        /// isLyncOnActiveCall.
        /// </summary>
        private void ConversationManagerConversationAdded(object sender, ConversationManagerEventArgs e)
        {
            var modality = e.Conversation.Modalities[ModalityTypes.AudioVideo];
            modality.ModalityStateChanged += AvModalityStateChanged;
        }

        /// <summary>
        /// Joining and Connecting mark a Lync call; Disconnected clears it and schedules the
        /// line-state replay after 2 seconds. Other states, such as Connected or OnHold, leave the
        /// flag as it is.
        /// </summary>
        private void AvModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
            switch (e.NewState)
            {
                case ModalityState.Disconnected:
                    isLyncOnActiveCall = false;
                    waitForLineBusyTimer.Change(WAIT_FOR_LINEBUSY_INTERVAL_MS, WAIT_FOR_LINEBUSY_INTERVAL_MS);
                    break;

                case ModalityState.Joining:
                    isLyncOnActiveCall = true;
                    break;

                case ModalityState.Connecting:
                    isLyncOnActiveCall = true;
                    break;
            }
        }

        /// <summary>
        /// Acts only on availability changes while the client is usable and the sender is a
        /// Contact. Each case compares the new value with the cached availability and activity, and
        /// both caches are updated at the end.
        /// </summary>
        private void ContactInformationChanged(object sender, ContactInformationChangedEventArgs e)
        {

            if (IsLyncAvailable(lyncClient) && e.ChangedContactInformation.Contains(ContactInformationType.Availability))
            {
                var self = sender as Contact;
                if (self != null)
                {
                    var presence = (ContactAvailability)self.GetContactInformation(ContactInformationType.Availability);
                    var presenceNote = (String)self.GetContactInformation(ContactInformationType.Activity);
                    switch (presence)
                    {
                        case ContactAvailability.Free:
                            // Returning to Free from FreeIdle or plain Away: a busy line publishes
                            // Busy and records Free as owed; idle-busy also publishes Busy and
                            // returns before the caches are updated.
                            if (!isLyncOnActiveCall)
                            {
                                if (lyncCurrentAvailabilty == ContactAvailability.FreeIdle ||
                                    (lyncCurrentAvailabilty == ContactAvailability.Away &&
                                     currentActivity.ToLower() == ACTIVITY_AWAY))
                                {
                                    if (isLineBusy)
                                    {
                                        lyncPreviousPresence = ContactAvailability.Free;
                                        SetPresence(ContactAvailability.Busy);
                                    }
                                    if (isIdleBusy)
                                    {
                                        SetPresence(ContactAvailability.Busy);
                                        return;
                                    }
                                }
                                // Reached after the Busy publish for a busy line too, so the light
                                // turns off in that path.
                                callManager.SetBusyLight(false);
                            }
                            break;

                        case ContactAvailability.Away:
                            if (!isLyncOnActiveCall)
                            {
                                // Only an Away reached from a busy-like state, during screen saver
                                // or input idle with the line busy, is flagged as idle-away.
                                if (lyncCurrentAvailabilty== ContactAvailability.Busy ||
                                    lyncCurrentAvailabilty== ContactAvailability.BusyIdle ||
                                    lyncCurrentAvailabilty== ContactAvailability.DoNotDisturb)
                                {
                                    if (IsScreenSaverRunning() || IsSystemIdle())
                                    {
                                        if (isLineBusy)
                                        {
                                            isAwayDueToSystemIdle = true;
                                        }
                                    }
                                }
                            }
                            break;

                        case ContactAvailability.Busy:
                            if (!isLyncOnActiveCall)
                            {
                                // Back to Busy from BusyIdle, DoNotDisturb or plain Away after an
                                // idle-away that the line no longer needs: Free is published
                                // instead.
                                if (lyncCurrentAvailabilty== ContactAvailability.BusyIdle ||
                                    lyncCurrentAvailabilty== ContactAvailability.DoNotDisturb ||
                                    (lyncCurrentAvailabilty== ContactAvailability.Away && currentActivity.ToLower() == ACTIVITY_AWAY))
                                {
                                    if (isAwayDueToSystemIdle && !isLineBusy)
                                    {
                                        SetPresence(ContactAvailability.Free);
                                        isAwayDueToSystemIdle = false;
                                    }
                                }
                            }

                            // Busy with no device call and no Lync call turns the busy light on.
                            if (!isLineBusy && !isLyncOnActiveCall)
                            {
                                callManager.SetBusyLight(true);
                            }
                            break;

                        case ContactAvailability.DoNotDisturb:
                            if (!isLyncOnActiveCall)
                            {
                                // Same handling as Busy, for DoNotDisturb.
                                if (lyncCurrentAvailabilty== ContactAvailability.BusyIdle ||
                                    lyncCurrentAvailabilty== ContactAvailability.DoNotDisturb ||
                                    (lyncCurrentAvailabilty== ContactAvailability.Away && currentActivity.ToLower() == ACTIVITY_AWAY))
                                {
                                    if (isAwayDueToSystemIdle && !isLineBusy)
                                    {
                                        SetPresence(ContactAvailability.Free);
                                        isAwayDueToSystemIdle = false;
                                    }
                                }
                            }

                            if (!isLineBusy && !isLyncOnActiveCall)
                            {
                                callManager.SetBusyLight(true);
                            }
                            break;
                    }
                    // Caches are refreshed here, so the next change compares against this one.
                    lyncCurrentAvailabilty = presence;
                    currentActivity = presenceNote;
                }
            }
        }
        private void LyncClientStateChanged(object sender, ClientStateChangedEventArgs e)
        {
            // Both SignedOut and SigningOut save the current availability and owed restore before
            // unhooking asynchronously.
            if ((e.NewState == ClientState.SignedOut) ||
                (e.NewState == ClientState.SigningOut))
            {
                lyncPreviousStateBeforeSignout = lyncPreviousPresence;
                lyncStateBeforeSignOut = lyncCurrentAvailabilty;
                lyncDisconnectedEventDelegate.BeginInvoke(null, null);
            }
        }

        private void SystemEventPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only Suspend is handled; the ping timer reconnects after resume, and the flag
            // selects the suspend path in UpdateLyncPresenceOnSignedIn.
            if (e.Mode == PowerModes.Suspend)
            {
                isPowerModeChanged = true;
                lyncStateBeforePowerModeChange = lyncCurrentAvailabilty;
                lyncPreviousStateBeforePowerModeChange = lyncPreviousPresence;
                // The line is treated as idle across suspend, so sign-in does not keep a busy line
                // state.
                isLineBusy = false;
                lyncDisconnectedEventDelegate.BeginInvoke(null, null);
            }
        }
        #endregion

        /// <summary>
        /// Disposes and nulls the three timers; the null checks make a repeated call harmless.
        /// </summary>
        public void Dispose()
        {
            if (lyncPingTimer != null)
            {
                lyncPingTimer.Dispose();
                lyncPingTimer = null;
            }
            if (waitForLineBusyTimer != null)
            {
                waitForLineBusyTimer.Dispose();
                waitForLineBusyTimer = null;
            }
            if (awayCheckTimer != null)
            {
                awayCheckTimer.Dispose();
                awayCheckTimer = null;
            }
        }
        /// <summary>
        /// Finds the first active conversation whose audio/video modality is not Disconnected and,
        /// if it is on hold, begins a retrieve. modalityCallback finishes it through the "RETRIEVE"
        /// tag. Every exception is logged.
        /// </summary>
        public void JackConnected()
        {
            Logger.Write(string.Format("Lync.JackConnected lyncClient={0}", lyncClient));

            try
            {

                if (lyncClient == null)
                {
                    Logger.Write("Lync.JackConnected Lync client not found");
                    return;
                }

                Logger.Write(string.Format("Lync.JackConnected lyncClient={0}, state={1}", lyncClient, lyncClient.State));

                if (lyncClient.State != ClientState.SignedIn)
                {
                    Logger.Write("Lync.JackConnected Lync not signed in");
                    return;
                }

                Utility.EnumerableExtensions.ForEach(lyncClient.ConversationManager.Conversations, l => Logger.Write(string.Format("Lync.JackConnected conversation:{0}", l.State)));

                // ToList takes a snapshot of the conversations before filtering, and each one's
                // audio/video modality is read by index.
                var conversation = lyncClient.ConversationManager.Conversations
                   .ToList()
                   .FirstOrDefault(ac => ac.State == ConversationState.Active &&
                   ac.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Disconnected);

                if (conversation == null)
                {
                    Logger.Write("Lync.JackConnected No audio conversation");
                    return;
                }

                var avModality = (AVModality)conversation.Modalities[ModalityTypes.AudioVideo];

                Logger.Write(string.Format("Lync.JackConnected resume held call state='{0}'", avModality.State));

                if (avModality.State == ModalityState.OnHold)
                {
                    Logger.Write("Lync.JackConnected resuming");
                    // State layout read by modalityCallback: index 0 is the modality, index 1 is
                    // the operation tag.
                    var asyncInfoModality = new object[] { conversation.Modalities[ModalityTypes.AudioVideo], "RETRIEVE" };
                    conversation.Modalities[ModalityTypes.AudioVideo].BeginRetrieve(new AsyncCallback(modalityCallback), asyncInfoModality);
                }


            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("Lync.JackConnected got an exception: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Finds the same active audio conversation and begins a blind unattended transfer to the
        /// user's work or home endpoint. With no endpoint, a connected call is put on hold instead.
        /// Exceptions are logged by type, with an outer catch for the rest.
        /// </summary>
        public void JackDisconnected()
        {
            Logger.Write(string.Format("Lync.JackDisconnected lyncClient={0}", lyncClient));

            try
            {
                if (lyncClient == null)
                {
                    Logger.Write("Lync.JackConnected Lync client not found");
                    return;
                }

                Logger.Write(string.Format("Lync.JackDisconnected lyncClient.State={0}", lyncClient.State));

                if (lyncClient.State != ClientState.SignedIn)
                {
                    Logger.Write("Lync.JackConnected Lync not signed in");
                    return;
                }

                var conversation = lyncClient.ConversationManager.Conversations
                    .ToList()
                    .FirstOrDefault(ac => ac.State == ConversationState.Active &&
                    ac.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Disconnected);

                if (conversation == null)
                {
                    Logger.Write("Lync.JackConnected No audio conversation");
                    return;
                }

                var avModality = (AVModality)conversation.Modalities[ModalityTypes.AudioVideo];
                // The callback finishes the transfer through the captured avModality and logs any
                // failure.
                var endCallBack = new AsyncCallback((ar) =>
                {
                    try
                    {
                        ModalityState modState;
                        IList<string> associatedParticipants;
                        avModality.EndTransfer(out modState, out associatedParticipants, ar);
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Lync.JackDisconnected callback: {0}", ex.Message));
                    }
                });

                try
                {
                    List<string> associatedParticipants = new List<string>();
                    var asyncInfoTransferModality = new object[]
                    {
                        ModalityState.Transferring, 
                        associatedParticipants,
                        avModality
                    };

                    Logger.Write("Lync.JackDisconnected transferring to mobile....");

                    var endPoint = GetContactEndpoint();
                    if (endPoint == null)
                    {
                        Logger.Write(string.Format("Lync.JackDisconnected, putting on hold, state='{0}'", avModality.State));
                        // The combined test holds a call only when it is Connected.
                        if (avModality.State != ModalityState.OnHold && avModality.State == ModalityState.Connected)
                        {
                            var asyncInfoModality = new object[] { conversation.Modalities[ModalityTypes.AudioVideo], "HOLD" };
                            conversation.Modalities[ModalityTypes.AudioVideo].BeginHold(new AsyncCallback(modalityCallback), asyncInfoModality);
                        }

                        return;
                    }

                    // Returns right away; completion arrives in endCallBack.
                    avModality.BeginTransfer(endPoint, TransferOptions.BlindUnattended, endCallBack, asyncInfoTransferModality);


                    #region Tracking for Microsoft.Skype.ForBusiness_Intelligent_Call_Transfer

                    // Writes a tracking entry with category "RI" once the transfer has begun.
                    Logger.Write("[Track:Microsoft Skype for Business.Intelligent Call Transfer]", "RI");

                    #endregion

                }
                catch (ItemNotFoundException ex)
                {
                    Logger.Write(string.Format("Lync.JackDisconnected ItemNotFoundException: {0}", ex.Message));
                }
                catch (ArgumentException ex)
                {
                    Logger.Write(string.Format("Lync.JackDisconnected ArgumentException: {0}", ex.Message));
                }
                catch (LyncClientException ex)
                {
                    Logger.Write(string.Format("Lync.JackDisconnected LyncClientException: {0}", ex.Message));
                }
                catch (SystemException ex)
                {
                    Logger.Write(string.Format("Lync.JackDisconnected SystemException: {0}", ex.Message));
                }
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("Lync.JackDisconnected outer exception message: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Finishes a hold, retrieve, connect or forward by matching the tag string at index 1 and
        /// calling the matching End method on the modality at index 0. Unknown tags do nothing, and
        /// exceptions are logged.
        /// </summary>
        private void modalityCallback(IAsyncResult arModality)
        {
            var asyncInfo = (object[])arModality.AsyncState;
            try
            {
                if (arModality.IsCompleted)
                {
                    Logger.Write("Lync.modalityCallback avmodality=" + asyncInfo[1]);
                    if ((asyncInfo[1]).ToString() == "RETRIEVE")
                    {
                        ((AVModality)asyncInfo[0]).EndRetrieve(arModality);
                    }
                    if ((asyncInfo[1]).ToString() == "HOLD")
                    {
                        ((AVModality)asyncInfo[0]).EndHold(arModality);
                    }
                    if ((asyncInfo[1]).ToString() == "CONNECT")
                    {
                        ((AVModality)asyncInfo[0]).EndConnect(arModality);
                    }
                    if ((asyncInfo[1]).ToString() == "FORWARD")
                    {
                        ((AVModality)asyncInfo[0]).EndForward(arModality);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("Lync.modalityCallback JackConnected got an exception: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Logs every endpoint of the signed-in user, then returns the first UserWork endpoint,
        /// else the first UserHome, else null. Example: [UserMobile, UserHome] returns the home
        /// endpoint.
        /// </summary>
        private ContactEndpoint GetContactEndpoint()
        {
            if (lyncClient.Self == null)
                return null;

            // Cast to List<object>; each entry is later cast to ContactEndpoint.
            var contactEndpoints = (List<object>)lyncClient.Self.Contact.GetContactInformation(ContactInformationType.ContactEndpoints);

            try
            {
                Logger.Write("Lync.GetContactEndpoint ContactEndpoints start");
                contactEndpoints.ForEach(ep =>
                {
                    var endpoint = (ContactEndpoint)ep;
                    Logger.Write(string.Format("Lync.GetContactEndpoint Contactendpoint type={0}, displayname={1}, uri={2}",
                        endpoint.Type, endpoint.DisplayName, endpoint.Uri));
                });

                Logger.Write("Lync.GetContactEndponit ContactEndpoints end");
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("Lync.GetContactEndpoint contactendpoint: {0}", ex.Message));
            }


            var workContactEndPoint = (ContactEndpoint)contactEndpoints.FirstOrDefault(e => ((ContactEndpoint)e).Type == ContactEndpointType.UserWork);
            if (workContactEndPoint != null)
                return workContactEndPoint;

            var homeContactEndPoint = (ContactEndpoint)contactEndpoints.FirstOrDefault(e => ((ContactEndpoint)e).Type == ContactEndpointType.UserHome);
            if (homeContactEndPoint != null)
                return homeContactEndPoint;

            return null;
        }

        /// <summary>
        /// Parameterless delegates invoked through BeginInvoke to run LyncAvailable and
        /// LyncDisconnected asynchronously.
        /// </summary>
        private delegate void LyncConnectedEventDelegate();

        private delegate void LyncDisconnectedEventDelegate();
    }
}
