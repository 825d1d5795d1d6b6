/*
 * Connects the application's call manager to a softphone through a headset interface, implementing
 * ISoftphone in both directions. Connect resets state and starts a retry timer, Reconnect
 * registers with the interface once a configured softphone process is running and attaches this
 * object to the call manager, and Disconnect unregisters and detaches it. Interface events and
 * user actions are each queued with BeginInvoke through a delegate field, so callers return at
 * once. The handlers ending in D then forward connection ids to the call manager or to the
 * interface. The found-process flag and the phoneLines list are the state these paths share.
 */
namespace GaldeviaOneXIntegration_Part.Integration
{
    using GaldeviaOneXIntegration_Part.Properties;
    using HeadSetInterfaceLib;
    using Microsoft.Practices.EnterpriseLibrary.Logging;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Threading;

    internal partial class GaldeviaClient : ISoftphone
    {
        public const string NOTCONNECTED = "Make sure {0} is running and you are logged in";
        public const string CONNECTED = "Connected";
        public const string NO_HEADSET_AVAILABLE = "No headset available";
        /// <summary>
        /// Cached window handle of the softphone; IntPtr.Zero means not yet found. Connect clears
        /// it, so the next BringInFocus searches again.
        /// </summary>
        private nint hWndGaldeviaOneX;
        private UpdateStatusMessageDelegate statusMessageDelegate;
        /// <summary>
        /// True from a successful Register until Reconnect sees the process gone or Disconnect
        /// runs; while true, Reconnect only checks the process and does not register again.
        /// </summary>
        private bool galdeviaOneXProcessFound;
        private DispatcherTimer connectRetryTimer;
        /// <summary>
        /// 10000 ms is ten seconds between connection attempts.
        /// </summary>
        private const int CONNECT_RETRY_INTERVAL_MS = 10000;

        /// <summary>
        /// Receives this object through SetSoftphone(this) on connect and SetSoftphone(null)
        /// whenever the connection is lost or dropped.
        /// </summary>
        private CallManager callManager;

        private nint ourWindowHandle;
        private readonly MainForm mainForm;
        /// <summary>
        /// Per-connection state for calls that got raw state 8 while ringing; the session-ended and
        /// session-updated handlers lock on it, because queued handlers can run on different
        /// threads at once.
        /// </summary>
        private readonly List<CallStateHelper> phoneLines;

        #region Delegates

        /// <summary>
        /// Each delegate type matches the signature of one action or event method, so that method
        /// can be queued with BeginInvoke.
        /// </summary>
        private delegate void AcceptCallDelegate(int callId);
        private delegate void GaldeviaEstablishedEventDelegate(short nConnectionId);
        private delegate void GaldeviaHeldEventDelegate(short nConnectionId);
        private delegate void GaldeviaIncomingSessionEventDelegate(short nConnectionId);
        private delegate void GaldeviaMuteStateEventDelegate(ushort nMute);
        private delegate void GaldeviaSessionCreatedEventDelegate(short nConnectionId);
        private delegate void GaldeviaSessionEndedEventDelegate(short nConnectionId);
        private delegate void GaldeviaSessionUpdatedEventExDelegate(short nConnectionId, short nCallState);
        private delegate void GaldeviaUnheldEventDelegate(short nConnectionId);
        private delegate void DialDelegate(string number);
        private delegate void EndCallDelegate(int callId);
        private delegate void RejectCallDelegate(int callId);
        private delegate void ResumeHeldCallDelegate(int callId);
        private delegate void SetCallOnHoldDelegate(int callId);
        private delegate void SetMicrophoneMuteDelegate(bool muted);

        /// <summary>
        /// The public action methods queue their work through these fields; invoking a field that
        /// is null throws NullReferenceException in the caller.
        /// </summary>
        private AcceptCallDelegate acceptCallDel;
        private RejectCallDelegate rejectCallDel;
        private EndCallDelegate endCallDel;
        private SetCallOnHoldDelegate setCallOnHoldDel;
        private ResumeHeldCallDelegate resumeHeldCallDel;
        private DialDelegate dialDel;
        private SetMicrophoneMuteDelegate setMicrophoneMuteDel;

        /// <summary>
        /// The event wrapper methods queue each softphone event through these fields.
        /// </summary>
        private GaldeviaEstablishedEventDelegate galdeviaEstablishedEventDel;
        private GaldeviaHeldEventDelegate galdeviaHeldEventDel;
        private GaldeviaIncomingSessionEventDelegate galdeviaIncomingSessionEventDel;
        private GaldeviaMuteStateEventDelegate galdeviaMuteStateEventDel;
        private GaldeviaSessionCreatedEventDelegate galdeviaSessionCreatedEventDel;
        private GaldeviaSessionEndedEventDelegate galdeviaSessionEndedEventDel;
        private GaldeviaSessionUpdatedEventExDelegate galdeviaSessionUpdatedEventExDel;
        private GaldeviaUnheldEventDelegate galdeviaUnheldEventDel;

        #endregion

        /// <summary>
        /// When null, every action method does nothing, and Reconnect and Disconnect return without
        /// changes.
        /// </summary>
        private GaldeviaHeadsetInterface galdeviaInterface;

        #region Handle Focus events 

        /// <summary>
        /// Searches for the window only while no handle is cached; once found, the handle is reused
        /// until Connect clears it.
        /// </summary>
        public void BringInFocus()
        {
            if (hWndGaldeviaOneX == IntPtr.Zero)
            {
                hWndGaldeviaOneX = GetGaldeviaOneXWindowHandle();
            }
            if (hWndGaldeviaOneX != IntPtr.Zero)
            {
                // Restoring alone did not work on Win7/IE11, so the window is shown first and then restored
                Win32API.ShowWindowAsync(hWndGaldeviaOneX, Win32API.ShWindowCommond.MINIMIZED);
                Win32API.ShowWindowAsync(hWndGaldeviaOneX, Win32API.ShWindowCommond.RESTORED);
                // Brings the window to the foreground only after the minimize and restore requests
                // have been posted.
                Win32API.SetForegroundWindow(hWndGaldeviaOneX);
            }
            else
            {
                Logger.Write("AVAYAONEX Unable to set the focus");
            }
        }

        /// <summary>
        /// Returns the first top-level window whose title begins with the configured text, or
        /// IntPtr.Zero when none does.
        /// </summary>
        private IntPtr GetGaldeviaOneXWindowHandle()
        {
            IntPtr hWndWindow = IntPtr.Zero;

            string title = Settings.Default.GaldeviaOneXTitleMatch;
            System.Text.StringBuilder sbTitle = new System.Text.StringBuilder(title.Length + 1);

            // Loop through the top-level windows to find the one whose title starts with the configured phrase
            do
            {
                // A null parent with the previous handle as the child-after argument steps through
                // the top-level windows in order; it returns zero after the last one, which ends
                // the loop.
                hWndWindow = Win32API.FindWindowEx(IntPtr.Zero, hWndWindow, null, null);
                // The count includes the terminating null, so at most title.Length characters are
                // read: with the title "Phone", a window named "Phone Center" reads as "Phone" and
                // matches.
                Win32API.GetWindowText(hWndWindow, sbTitle, title.Length + 1);
                if ((sbTitle.Length > 0) && (sbTitle.ToString().StartsWith(title)))
                {
                    break;
                }
            }
            while (!hWndWindow.Equals(IntPtr.Zero));
            return hWndWindow;
        }
        #endregion

        /// <summary>
        /// Only prepares the connection and starts the timer; registering with the interface is
        /// left to Reconnect.
        /// </summary>
        public void Connect(nint ourWindowHandle)
        {
            this.ourWindowHandle = ourWindowHandle;
            hWndGaldeviaOneX = IntPtr.Zero;
            galdeviaOneXProcessFound = false;
            statusMessageDelegate(NOTCONNECTED);
            connectRetryTimer.Start();

        }

        /// <summary>
        /// Does nothing when galdeviaInterface is null, which also leaves the retry timer running.
        /// Otherwise it stops the timer before Unregister so a tick cannot register again
        /// mid-disconnect.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (galdeviaInterface != null)
                {
                    connectRetryTimer.Stop();
                    galdeviaInterface.Unregister();
                    statusMessageDelegate(NOTCONNECTED);
                    Logger.Write("AVAYAONEX Unregistered from one-X Communicator/Agent");
                    // Detaches the call manager so it stops routing actions to this softphone.
                    callManager.SetSoftphone(null);
                    galdeviaOneXProcessFound = false;
                    // Drops all per-connection state; a later connection starts with an empty
                    // list.
                    phoneLines.Clear();
                }
            }
            catch (Exception ex)
            {
                Logger.Write("AVAYAONEX Disconnect failed. Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Its signature fits an EventHandler such as a DispatcherTimer Tick. While connected, it
        /// returns if the process still runs. If the process has gone, it detaches and marks the
        /// client disconnected. In both the never-connected and just-lost cases, it registers again
        /// as soon as a process is found.
        /// </summary>
        private void Reconnect(Object state, EventArgs eventArgs)
        {
            try
            {            
                if (galdeviaInterface != null)
                {
                    if (galdeviaOneXProcessFound)
                    {
                        if (IsGaldeviaSoftphoneRunning())
                        {
                            return; // Already connected to galdevia softphone
                        }
                        else
                        {
                            // The flag is cleared first, so the check below decides on its own
                            // whether to register again on this same tick.
                            galdeviaOneXProcessFound = false;
                            callManager.SetSoftphone(null);
                            statusMessageDelegate(NOTCONNECTED);
                            Logger.Write("AVAYAONEX Disconnected from one-X Communicator/Agent");
                        }
                    }
                    if (IsGaldeviaSoftphoneRunning())
                    {
                        Logger.Write("AVAYAONEX Reconnect softphone is running");
                        // Register runs before the flag and SetSoftphone, so a throwing Register
                        // leaves galdeviaOneXProcessFound false and the call manager still detached,
                        // and the next tick tries again.
                        galdeviaInterface.Register();
                        galdeviaOneXProcessFound = true;                     
                        statusMessageDelegate(CONNECTED);
                        Logger.Write("AVAYAONEX Connected to Galdevia one-X server");
                        callManager.SetSoftphone(this);                        
                    }                   
                }
            }
            catch
            {
                // Any exception, including one from Register, only shows the disconnected status;
                // the flag and the call manager keep their previous values.
                statusMessageDelegate(NOTCONNECTED);
            }
        }

        /// <summary>
        /// Checks the four single-name settings in order, then every name in the collection
        /// setting, returning true at the first name with a running process; GetProcessesByName
        /// takes names without the .exe extension.
        /// </summary>
        private bool IsGaldeviaSoftphoneRunning()
        {
            if (System.Diagnostics.Process.GetProcessesByName(Settings.Default.GaldeviaOneXAgentProcessName).Length > 0)
            {
                return true;
            }
            if (System.Diagnostics.Process.GetProcessesByName(Settings.Default.GaldeviaOneXCommunicatorProcessName).Length > 0)
            {
                return true;
            }
            if (System.Diagnostics.Process.GetProcessesByName(Settings.Default.GaldeviaAuraAgentDesktopProcessName).Length > 0)
            {
                return true;
            }
            if (System.Diagnostics.Process.GetProcessesByName(Settings.Default.GaldeviaCommunicatorProcessName).Length > 0)
            {
                return true;
            }
            foreach (var item in Settings.Default.GaldeviaMicrosoftLync2013ProcessName)
            {
                if (System.Diagnostics.Process.GetProcessesByName(item).Length > 0)
                {
                    return true;
                }
            }
            // Written on every call that finds nothing, so each retry tick without a client adds a
            // log line.
            Logger.Write("AVAYAONEX IsGaldeviaSoftphoneRunning found NO clients");
            return false;
        }

        #region HeadsetInterface Events Async

        /// <summary>
        /// Queues the event to a thread-pool thread and returns at once; nothing waits for it, and
        /// queued events can run in any order relative to each other.
        /// </summary>
        private void GaldeviaIncomingSessionEvent(short nConnectionId)
        {
            galdeviaIncomingSessionEventDel.BeginInvoke(nConnectionId, null, null);
        }

        private void GaldeviaSessionCreatedEvent(short nConnectionId)
        {
            galdeviaSessionCreatedEventDel.BeginInvoke(nConnectionId, null, null);
        }

        private void GaldeviaSessionEndedEvent(short nConnectionId)
        {
            galdeviaSessionEndedEventDel.BeginInvoke(nConnectionId, null, null);
        }

        private void GaldeviaSessionUpdatedEventEx(short nConnectionId, short nCallState)
        {
            galdeviaSessionUpdatedEventExDel.BeginInvoke(nConnectionId, nCallState, null, null);
        }

        private void GaldeviaEstablishedEvent(short nConnectionId)
        {
            galdeviaEstablishedEventDel.BeginInvoke(nConnectionId, null, null);
        }

        private void GaldeviaHeldEvent(short nConnectionId)
        {
            galdeviaHeldEventDel.BeginInvoke(nConnectionId, null, null);
        }

        private void GaldeviaUnheldEvent(short nConnectionId)
        {
            galdeviaUnheldEventDel.BeginInvoke(nConnectionId, null, null);
        }

        private void GaldeviaMuteStateEvent(ushort nMute)
        {
            galdeviaMuteStateEventDel.BeginInvoke(nMute, null, null);
        }

        #endregion

        #region Actions asyncronous

        /// <summary>
        /// Queued on the thread pool like the event wrappers, so the call returns before the
        /// interface has acted, and failures are only logged by the D methods.
        /// </summary>
        public void AcceptCall(int callId)
        {
            acceptCallDel.BeginInvoke(callId, null, null);
        }

        public void RejectCall(int callId)
        {
            rejectCallDel.BeginInvoke(callId, null, null);
        }

        public void EndCall(int callId)
        {
            endCallDel.BeginInvoke(callId, null, null);
        }

        public void SetMicrophoneMute(bool muted)
        {
            setMicrophoneMuteDel.BeginInvoke(muted, null, null);
        }

        public void SetCallOnHold(int callId)
        {
            setCallOnHoldDel.BeginInvoke(callId, null, null);
        }

        public void ResumeHeldCall(int callId)
        {
            resumeHeldCallDel.BeginInvoke(callId, null, null);
        }

        public void Dial(string number)
        {
            dialDel.BeginInvoke(number, null, null);
        }

        #endregion

        #region HeadsetInterface Events

        /// <summary>
        /// Exceptions from the call manager are swallowed without logging here and in the other
        /// event handlers below, except the session-updated one.
        /// </summary>
        private void GaldeviaIncomingSessionEventD(short nConnectionId)
        {
            try
            {
                callManager.FromSoftphoneIncomingCall(nConnectionId, "");
            }
            catch (Exception)
            {
            }
        }

        private void GaldeviaSessionCreatedEventD(short nConnectionId)
        {
            try
            {
                callManager.FromSoftphoneOutgoingCall(nConnectionId, "");
            }
            catch (Exception)
            {
            }
        }

        private void GaldeviaSessionEndedEventD(short nConnectionId)
        {
            // The lock covers both the call manager notification and the list removal, so a
            // concurrent session update cannot add a line for this id between them.
            lock (phoneLines)
            try
            {
                callManager.FromSoftphoneCallEnded(nConnectionId);
                // Removes every entry for this id, including duplicates; an id with no entry
                // leaves the list unchanged.
                phoneLines.RemoveAll(l => l.CallId == nConnectionId);
            }
            catch (Exception)
            {
            }
        }

        private void GaldeviaSessionUpdatedEventExD(short nConnectionId, short nCallState)
        {                                           
            lock (phoneLines)
            try
            {
                Logger.Write(string.Format("AVAYAONEX GaldeviaSessionUpdatedEvenExD Id: {0} CallState: {1}", nConnectionId, nCallState));
                Call call = Call.FindCall(nConnectionId);
                CallStateHelper phoneLine = phoneLines.FirstOrDefault(l => l.CallId == nConnectionId);
                // The cast always succeeds, even for a value not defined in the enum.
                GaldeviaCallState callState = (GaldeviaCallState)nCallState;
                // Fires only for the first raw state 8 of a ringing incoming call. Adding the line
                // makes phoneLine non-null for this id, so later updates take the second branch.
                // For example, id 5 with state 8 adds a line and ends the call, and a following
                // update for id 5 only stores the new state.
                if (call != null && call.GetCallState() == CallState.IncomingRing && phoneLine == null && nCallState == 8)
                {
                    phoneLines.Add(new CallStateHelper(nConnectionId, callState));
                    // Reports the ringing call as ended to the call manager, while its line stays
                    // in phoneLines until the session-ended event removes it.
                    callManager.FromSoftphoneCallEnded(nConnectionId);
                }
                else if (phoneLine != null)
                {
                    // Updates are ignored for ids with no line, which covers every call that never
                    // got raw state 8 while ringing.
                    phoneLine.CallState = callState;
                }
            }
            catch (Exception ex)
            {
                Logger.Write("AVAYAONEX GaldeviaSessionUpdatedEventExD failed. Exception: " + ex.Message);
            }
        }

        private void GaldeviaEstablishedEventD(short nConnectionId)
        {
            try
            {
                callManager.FromSoftphoneCallInProgress(nConnectionId);
            }
            catch (Exception)
            {
            }
        }

        private void GaldeviaHeldEventD(short nConnectionId)
        {
            try
            {
                callManager.FromSoftphoneCallOnHold(nConnectionId);
            }
            catch (Exception)
            {
            }
        }

        private void GaldeviaMuteStateEventD(ushort nMute)
        {
            try
            {
                // Only the value 1 means muted; any other value, such as 0 or 2, is reported as
                // unmuted.
                if (nMute == 1)
                {
                    callManager.FromSoftphoneMicrophoneMute(true);
                }
                else
                {
                    callManager.FromSoftphoneMicrophoneMute(false);
                }
            }
            catch (Exception)
            {
            }
        }

        private void GaldeviaUnheldEventD(short nConnectionId)
        {
            try
            {
                callManager.FromSoftphoneCallResumed(nConnectionId);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Actions Functions

        private void AcceptCallD(int callId)
        {
            try
            {
                if (galdeviaInterface != null)
                {
                    // The int id is narrowed to short; in the default unchecked context a value
                    // above 32767 wraps, so 40000 becomes -25536.
                    galdeviaInterface.AnswerCall((short)callId);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("AVAYAONEX AcceptCall failed. Exception: " + ex.Message);
            }
        }

        private void RejectCallD(int callId)
        {            
            try
            {
                if (galdeviaInterface != null)
                {
                }
            }
            catch (Exception ex)
            {                
                Logger.Write("AVAYAONEX RejectCall failed. Exception: " + ex.Message);
            }
        }

        private void EndCallD(int callId)
        {        
            try
            {
                if (galdeviaInterface != null)
                {
                    galdeviaInterface.HangupCall((short)callId);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("AVAYAONEX EndCall failed. Exception: " + ex.Message);
                // When hangup throws, the call manager is still told the call ended, so the call
                // manager does not keep tracking a call the interface failed to close.
                callManager.FromSoftphoneCallEnded(callId);
            }
        }
      
        private void SetMicrophoneMuteD(bool muted)
        {
            try
            {
                if (galdeviaInterface != null)
                {
                    if (muted)
                    {
                        // Mute and unmute pass the same fixed arguments and take no call id.
                        galdeviaInterface.MuteCall(1,1);
                    }
                    else
                    {
                        galdeviaInterface.UnmuteCall(1,1);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("AVAYAONEX SetMicrophoneMute failed. Exception: " + ex.Message);
            }
        }

        private void SetCallOnHoldD(int callId)
        {            
            try
            {
                if (galdeviaInterface != null)
                {
                    galdeviaInterface.HoldCall((short)callId);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("AVAYAONEX SetCallOnHold failed. Exception: " + ex.Message);
            }
        }

        private void ResumeHeldCallD(int callId)
        {                      
            try
            {
                if (galdeviaInterface != null)
                {
                    galdeviaInterface.UnholdCall((short)callId);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("AVAYAONEX ResumeHeldCall failed. Exception: " + ex.Message);
            }
        }

        private void DialD(string number)
        {
            try
            {
                if (galdeviaInterface != null)
                {
                    short connectionId = -1;
                    // The connection id returned by MakeCall is not used here.
                    galdeviaInterface.MakeCall(number, out connectionId);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("AVAYAONEX Dial failed. Exception: " + ex.Message);
            }

        }
        #endregion
    }
}
