/*
 * Connects the call manager to a desktop softphone through a per-user named-pipe API. Connect only
 * starts a 10-second timer. Each tick checks whether one of two softphone processes exists and, if
 * so, starts the pipe. The pipe's connected event then registers, marks the adaptor connected and
 * hands it to CallManager.Softphone. Every pipe event is re-dispatched with BeginInvoke so that
 * its handler runs off the pipe's thread. A register response asks for the call list, and
 * call-status events update a six-slot line table under a lock and become call-manager
 * notifications. Commands from the call manager go straight to the pipe API, and any failure is
 * logged rather than thrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Autofac;
using Microsoft.Win32;
using GaldeviaOneXV3Integration.GaldeviaSDK;
using SoftphoneIntegrationPartInterface;

namespace GaldeviaOneXV3Integration
{
    public class SoftphoneAdaptor : ISoftphone, IDisposable
    {
        /// <summary>
        /// Used as both the first delay and the period of the retry timer, so the first attempt
        /// happens 10 s after Connect.
        /// </summary>
        private const int CONNECT_RETRY_INTERVAL_MS = 10000;
        /// <summary>
        /// Size of the line table. While all six slots hold calls, a newly reported call cannot be
        /// stored.
        /// </summary>
        private const int MAX_PHONELINES_ALLOWED = 6;
        /// <summary>
        /// Set when a tick sees the process. Together with isGaldeviaConnected it decides whether
        /// Reconnect only checks that the process is still alive.
        /// </summary>
        private bool softphoneProcessFound = false;
        GaldeviaPipeAPI galdeviaApi = null;
        /// <summary>
        /// Set only by OnConnectionEstablishedDel after RegisterRequest returns. Cleared by the
        /// disconnect and timeout handlers, by Disconnect, and by Reconnect when the process has
        /// gone.
        /// </summary>
        private bool isGaldeviaConnected = false;
        /// <summary>
        /// Zero until BringInFocus finds a matching window. After that the handle is reused and no
        /// new search is made.
        /// </summary>
        private IntPtr hWndGaldeviaOneX;
        /// <summary>
        /// Static, so all instances share one logger, and each constructor overwrites it.
        /// </summary>
        private static ILogger logger { get; set; }
        /// <summary>
        /// The handlers and Reconnect use CallManager and StatusMessageDelegate without null
        /// checks. Both must therefore be assigned before Connect starts the timer.
        /// </summary>
        public ICallManager CallManager { get; set; }
        public UpdateStatusMessageDelegate StatusMessageDelegate { get; set; }
        /// <summary>
        /// The pipe name is per Windows user, e.g. user "X" gives "GaldeviaCSDK-X".
        /// </summary>
        private string pipeName = "GaldeviaCSDK-" + Environment.UserName;
        /// <summary>
        /// Each non-null slot holds a call the softphone has reported. The slot stays until a
        /// status event marks it no longer in use.
        /// </summary>
        private readonly CallStateHelperClass.PhoneLine[] phoneLines = new CallStateHelperClass.PhoneLine[MAX_PHONELINES_ALLOWED];
        /// <summary>
        /// Parallel to phoneLines. lineInUse[i] is false when the last reported state of slot i's
        /// call is Failed, Ended or Ignored. The sweep at the end of OnCallStatusChangedDel uses it
        /// to free the slot.
        /// </summary>
        private readonly bool[] lineInUse = new bool[MAX_PHONELINES_ALLOWED];
        /// <summary>
        /// Guards both arrays. Status events run on pool threads and can overlap, so they are
        /// processed one at a time.
        /// </summary>
        private readonly object phoneLinesLock = new object();
        /// <summary>
        /// Each pipe event has a delegate of matching shape. Its handler calls BeginInvoke on it,
        /// so the pipe's raising thread returns at once and the work runs on a thread-pool thread.
        /// </summary>
        private delegate void OnCallStatusDelegate(GaldeviaPipeAPI.CallStatusEventArgs args);
        private readonly OnCallStatusDelegate onCallStatusDelegate;
        private delegate void OnMuteStatusDelegate(GaldeviaPipeAPI.MuteStatusEventArgs args);
        private readonly OnMuteStatusDelegate onMuteStatusDelegate;
        private delegate void OnRegisterResponseDelegate(GaldeviaPipeAPI.RegisterResponseEventArgs args);
        private readonly OnRegisterResponseDelegate onRegisterResponseDelegate;
        private delegate void OnConnectedDelegate();
        private readonly OnConnectedDelegate onConnectedDelegate;
        private delegate void OnTimeoutDelegate();
        private readonly OnTimeoutDelegate onTimeoutDelegate;
        private delegate void OnDisconnectedDelegate();
        private readonly OnDisconnectedDelegate onDisconnectedDelegate;
        /// <summary>
        /// The delegates are bound before the events are subscribed, so an event raised straight
        /// after subscription already finds its target.
        /// </summary>
        public SoftphoneAdaptor()
        {
            logger = IocContainer.Container.Resolve<ILogger>();
            this.galdeviaApi = new GaldeviaPipeAPI();
            onConnectedDelegate = OnConnectionEstablishedDel;
            onTimeoutDelegate = OnConnectionTimeOutDel;
            onDisconnectedDelegate = OnConnectionDisconnectedDel;
            onRegisterResponseDelegate = OnRegisterResponseDel;
            onCallStatusDelegate = OnCallStatusChangedDel;
            onMuteStatusDelegate = OnMuteStatusDel;
            this.galdeviaApi.OnRegisterStatus += new EventHandler<GaldeviaPipeAPI.RegisterResponseEventArgs>(this.OnRegisterStatus);
            this.galdeviaApi.OnCallStatus += new EventHandler<GaldeviaPipeAPI.CallStatusEventArgs>(this.OnCallStatus);
            this.galdeviaApi.OnMuteStatus += this.OnMuteStatus;
            this.galdeviaApi.OnTimeout += new EventHandler(this.OnTimeout);
            this.galdeviaApi.OnDisconnected += new EventHandler(this.OnDisconnected);
            this.galdeviaApi.OnConnected += new EventHandler(this.OnConnected);
            // Created stopped; Connect, a disconnect or a timeout starts it. Once started it keeps
            // firing every 10 seconds until Disconnect or Dispose, including while connected.
            connectRetryTimer = new Timer(Reconnect, null, Timeout.Infinite, Timeout.Infinite);
            connectRetryTimerRunning = false;
        }

        /// <summary>
        /// Timer callback, in two phases. If the adaptor was connected and the process still
        /// exists, the tick does nothing. If the process has gone, the adaptor detaches from the
        /// call manager, reports not connected, and falls through. The second phase starts the pipe
        /// whenever a process exists. Example: while connected, the softphone exits. The first
        /// check fails and the state is cleared; the second check also fails, so nothing starts.
        /// Once the softphone is running again, a later tick starts the pipe.
        /// </summary>
        private void Reconnect(object state)
        {
            try
            {
                bool isRunning;
                if (softphoneProcessFound && isGaldeviaConnected)
                {
                    isRunning = IsSoftphoneRunning();
                    if (isRunning)
                    {
                        return;
                    }
                    logger.Write("AVAYAONEXV3: SoftphoneAdaptor.Reconnect - Softphone is NOT running");
                    softphoneProcessFound = false;
                    isGaldeviaConnected = false;
                    CallManager.Softphone = null;
                    StatusMessageDelegate("Make sure {0} is running and you are logged in");
                    logger.Write("AVAYAONEXV3: Disconnected from AVAYAONEXV3");
                }
            
                // Reached on each tick while not connected, and after a detected exit. When no
                // process exists, softphoneProcessFound keeps its previous value.
                isRunning = IsSoftphoneRunning();
                if (isRunning)
                {
                    logger.Write("AVAYAONEXV3: SoftphoneAdaptor.Reconnect - Softphone is running");
                    softphoneProcessFound = true;
                    if (galdeviaApi != null)
                    {
                        // Called on every tick until OnConnected sets isGaldeviaConnected.
                        galdeviaApi.Start(pipeName);
                    }
                }
             }
             catch (Exception e)
             {
                // The timer keeps running after a failure, so the next tick retries.
                StatusMessageDelegate("Make sure {0} is running and you are logged in");
                logger.Write("AVAYAONEXV3: SoftphoneAdaptor.Reconnect - exception : " + e.Message);
                logger.Write(string.Format("AVAYAONEXV3: SoftphoneAdaptor.Reconnect - InnerInnerException: {0} ", e.InnerException));
             }
        
        }
        /// <summary>
        /// True when at least one process exists under either name. GetProcessesByName matches the
        /// process name without its extension.
        /// </summary>
        private bool IsSoftphoneRunning()
        {
            int isJabberClientRunning = Process.GetProcessesByName("Galdevia Equinox").Length;

            if (isJabberClientRunning != 0)
            {
                return true;
            }
            isJabberClientRunning = Process.GetProcessesByName("Galdevia IX Workplace").Length;
            if (isJabberClientRunning != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Turns one line's remote-party state into a call-manager notification. A null line means
        /// the call ended. For outgoing (Initiating, RemoteAlerting) and Established states, the
        /// mute state is pushed first and then the call state. States outside the listed ones
        /// produce no notification.
        /// </summary>
        private void UpdateCallState(CallStateHelperClass.PhoneLine line, String callId)
        {
            try
            {
                if (line == null)
                {
                    CallManager.FromSoftphoneCallEnded(callId);
                    return;
                }
                GaldeviaPipeAPI.CallParticipant remoteParty = line.RemoteParty;
                bool mute = line.microphoneMuted;
                if (remoteParty.CallState == GaldeviaPipeAPI.CallStates.Alerting)
                {
                    CallManager.FromSoftphoneIncomingCall(callId, remoteParty.DisplayName, null, remoteParty.Number);
                }
                else if (remoteParty.CallState == GaldeviaPipeAPI.CallStates.Initiating ||
                            remoteParty.CallState == GaldeviaPipeAPI.CallStates.RemoteAlerting)
                {
                    CallManager.FromSoftphoneMicrophoneMute(mute);
                    CallManager.FromSoftphoneOutgoingCall(callId, remoteParty.Number);
                }
                else if (remoteParty.CallState == GaldeviaPipeAPI.CallStates.Established)
                {
                    CallManager.FromSoftphoneMicrophoneMute(mute);
                    CallManager.FromSoftphoneCallInProgress(callId);
                }
                else if (remoteParty.CallState == GaldeviaPipeAPI.CallStates.Held)
                {
                    CallManager.FromSoftphoneCallOnHold(callId);
                }
                else if (remoteParty.CallState == GaldeviaPipeAPI.CallStates.Failed ||
                            remoteParty.CallState == GaldeviaPipeAPI.CallStates.Ended ||
                            remoteParty.CallState == GaldeviaPipeAPI.CallStates.Ignored)
                {
                    CallManager.FromSoftphoneCallEnded(callId);
                }
            }
            catch (Exception e)
            {
                logger.Write("AVAYAONEXV3: Error in processing call states from softphone." + e.Message);
            }
        }
        /// <summary>
        /// Each call-control command passes the call id to the matching pipe request. Results
        /// arrive later as call-status events, and an exception is only logged.
        /// </summary>
        public void AcceptCall(string callId)
        {
            try
            {
                galdeviaApi.API_AnswerCall(callId);
            }
            catch (Exception e)
            {
                logger.Write("AVAYAONEXV3: SoftphoneAdaptor.AcceptCall failed. Exception: " + e.Message);
            }
        }
        public void Dial(string number)
        {
            try
            {
                galdeviaApi.API_MakeCall(number);
            }
            catch (Exception e)
            {
                logger.Write("AVAYAONEXV3: SoftphoneAdaptor.Dial failed. Exception: " + e.Message);
            }
        }
        public void EndCall(string callId)
        {
            try
            {
                galdeviaApi.API_EndCall(callId);
            }
            catch (Exception e)
            {
                logger.Write("AVAYAONEXV3: SoftphoneAdaptor.EndCall failed. Exception: " + e.Message);
            }
        }
        /// <summary>
        /// Rejecting is sent as an ignore. The softphone later reports the call as Ignored, which
        /// the status handler treats as ended.
        /// </summary>
        public void RejectCall(string callId)
        {
            try
            {
                galdeviaApi.API_IgnoreCall(callId);
            }
            catch (Exception e)
            {
                logger.Write("AVAYAONEXV3: SoftphoneAdaptor.RejectCall failed. Exception: " + e.Message);
            }
        }
        public void ResumeHeldCall(string callId)
        {
            try
            {
                galdeviaApi.API_ResumeCall(callId);
            }
            catch (Exception e)
            {
                logger.Write("AVAYAONEXV3: SoftphoneAdaptor.ResumeHeldCall failed. Exception: " + e.Message);
            }
        }
        public void SetCallOnHold(string callId)
        {
            try
            {
                galdeviaApi.API_HoldCall(callId);
            }
            catch (Exception e)
            {
                logger.Write("AVAYAONEXV3: SoftphoneAdaptor.SetCallOnHold failed. Exception: " + e.Message);
            }
        }
        public void SetMicrophoneMute(string callId, bool muted)
        {
            try
            {
                galdeviaApi.API_MuteUnMuteCall(callId, muted);
            }
            catch (Exception e)
            {
                logger.Write("AVAYAONEXV3: SoftphoneAdaptor.SetMicrophoneMute failed. Exception: " + e.Message);
            }
        }
        public void SetPhoneKeyNumber(string callId, char key)
        {
            try
            {
                galdeviaApi.API_SendDTMF(callId, key);
            }
            catch (Exception e)
            {
                logger.Write("AVAYAONEXV3: Unable to send DTMF digits." + e.Message);
            }
        }
        /// <summary>
        /// Not guarded, so exceptions reach the caller. The answer comes back as an OnCallStatus
        /// event, not as a return value.
        /// </summary>
        public void GetActiveCallStatus()
        {
            galdeviaApi.API_GetCalls();
        }

        /// <summary>
        /// Walks the top-level windows and returns the first whose title starts with any of the
        /// three prefixes. Returns zero when the walk ends without a match.
        /// </summary>
        private IntPtr GetGaldeviaOneXWindowHandle()
        {
            IntPtr hWndGaldeviaOneX = IntPtr.Zero;
            String equinoxTitleMatch = "Galdevia Equinox";
            String oneXTitleMatch = "Galdevia IX Workplace";
            String workplaceTitleMatch = "Galdevia Workplace";
            // The buffer fits the longest prefix plus the terminating null: "Galdevia IX Workplace"
            // is 18 characters, so 19. Longer titles are cut to 18 characters, which is enough for
            // the StartsWith checks.
            int titleMaxLength = Math.Max(Math.Max(equinoxTitleMatch.Length, oneXTitleMatch.Length), workplaceTitleMatch.Length) + 1;
            StringBuilder stringBuilder = new StringBuilder(titleMaxLength);

            do
            {
                // Passing the previous handle as the child-after argument continues the walk after
                // it. Zero starts from the first window, and a zero result ends the loop.
                hWndGaldeviaOneX = Win32API.FindWindowEx(IntPtr.Zero, hWndGaldeviaOneX, null, null);
                Win32API.GetWindowText(hWndGaldeviaOneX, stringBuilder, titleMaxLength);
                // Windows with an empty title are skipped.
                if (stringBuilder.Length > 0)
                {
                    String title = stringBuilder.ToString();
                    if (title.StartsWith(equinoxTitleMatch) ||
                            title.StartsWith(oneXTitleMatch) ||
                            title.StartsWith(workplaceTitleMatch)) { break; }
                }
            }
            while (!hWndGaldeviaOneX.Equals(IntPtr.Zero));

            return hWndGaldeviaOneX;
        }

        private void OnConnected(object sender, EventArgs eventArgs)
        {
            onConnectedDelegate.BeginInvoke(null, null);
        }
        /// <summary>
        /// Registration happens here. The register response then triggers the call-list request in
        /// OnRegisterResponseDel.
        /// </summary>
        private void OnConnectionEstablishedDel()
        {
            // isGaldeviaConnected is set only after RegisterRequest succeeds. A repeated OnConnected
            // therefore does not register twice, and a failed registration can be retried on the
            // next connect.
            if (galdeviaApi != null && !isGaldeviaConnected)
            {
                try
                {
                    galdeviaApi.RegisterRequest();
                    isGaldeviaConnected = true;
                    // The adaptor is attached to the call manager only once registered. The
                    // disconnect paths set CallManager.Softphone back to null.
                    CallManager.Softphone = this;
                    StatusMessageDelegate("Connected");
                    logger.Write("AVAYAONEXV3: Connected to Galdevia One-X V3.");
                }
                catch (Exception)
                {
                    logger.Write("AVAYAONEXV3: Failed to acquire softphone status.");
                }
            }
        }
        private void OnDisconnected(object sender, EventArgs eventArgs)
        {
            onDisconnectedDelegate.BeginInvoke(null, null);
        }
        /// <summary>
        /// The timer restarts only if the flag is clear. Disconnect leaves the flag set, so the
        /// disconnect raised by its own Stop does not restart retries.
        /// </summary>
        private void OnConnectionDisconnectedDel()
        {
            isGaldeviaConnected = false;
            StatusMessageDelegate("Make sure {0} is running and you are logged in");
            CallManager.Softphone = null;
            logger.Write("AVAYAONEXV3: Disconnected from Galdevia One-X V3.");
            if (!connectRetryTimerRunning)
            {
                connectRetryTimer.Change(CONNECT_RETRY_INTERVAL_MS, CONNECT_RETRY_INTERVAL_MS);
                connectRetryTimerRunning = true;
            }
        }
        private void OnTimeout(object sender, EventArgs eventArgs)
        {
            onTimeoutDelegate.BeginInvoke(null, null);
        }
        /// <summary>
        /// Works like the disconnect handler, except that CallManager.Softphone stays attached and
        /// nothing is logged.
        /// </summary>
        private void OnConnectionTimeOutDel() {
            isGaldeviaConnected = false;
            StatusMessageDelegate("Make sure {0} is running and you are logged in");
            if (!connectRetryTimerRunning)
            {
                connectRetryTimer.Change(CONNECT_RETRY_INTERVAL_MS, CONNECT_RETRY_INTERVAL_MS);
                connectRetryTimerRunning = true;
            }
        }
        private void OnMuteStatus(object sender, GaldeviaPipeAPI.MuteStatusEventArgs eventArgs)
        {
            onMuteStatusDelegate.BeginInvoke(eventArgs, null, null);
        }
        /// <summary>
        /// A null args is ignored. The mute state applies to the softphone as a whole, so no call
        /// id is passed.
        /// </summary>
        private void OnMuteStatusDel(GaldeviaPipeAPI.MuteStatusEventArgs args)
        {

            try
            {
                if (args != null)
                {
                    CallManager.FromSoftphoneMicrophoneMute(args.IsMicrophoneMuted);
                }
            }
            catch (Exception ex)
            {
                logger.Write("AVAYAONEXV3: Failed to process mute event from GALDEVIA ONE-X V3." + ex.Message);
            }
        }
        private void OnRegisterStatus(object sender, GaldeviaPipeAPI.RegisterResponseEventArgs eventArgs)
        {
            onRegisterResponseDelegate.BeginInvoke(eventArgs, null, null);
        }
        /// <summary>
        /// The response content is not inspected. Any register response requests the full call
        /// list, so calls that existed before the connection are also loaded into the line table.
        /// </summary>
        private void OnRegisterResponseDel(GaldeviaPipeAPI.RegisterResponseEventArgs args)
        {

            GetActiveCallStatus();
        }
        private void OnCallStatus(object sender, GaldeviaPipeAPI.CallStatusEventArgs eventArgs)
        {
            onCallStatusDelegate.BeginInvoke(eventArgs, null, null);
        }
        /// <summary>
        /// For each listed call, the matching slot is updated, or a new call takes the first free
        /// slot. The call is then reported through UpdateCallState. Afterwards, every occupied slot
        /// marked not in use is reported ended and freed. Example: slot 0 holds call A as
        /// Established, and an event lists A as Ended. lineInUse[0] becomes false, UpdateCallState
        /// reports A ended, then the sweep reports A ended and clears slot 0. Slots whose call is
        /// absent from the list are left unchanged.
        /// </summary>
        private void OnCallStatusChangedDel(GaldeviaPipeAPI.CallStatusEventArgs args)
        {
            lock (phoneLinesLock)
            try
            {
                foreach (GaldeviaPipeAPI.Call call in args.CallList)
                {
                    bool callIdFound = false;
                    CallStateHelperClass.PhoneLine line = null;
                    for (int i = 0; i < MAX_PHONELINES_ALLOWED; i++)
                    {
                        line = phoneLines[i];
                        if (line != null && line.Id == call.CallId)
                        {
                            if (call.Participant.CallState == GaldeviaPipeAPI.CallStates.Failed ||
                                     call.Participant.CallState == GaldeviaPipeAPI.CallStates.Ended ||
                                     call.Participant.CallState == GaldeviaPipeAPI.CallStates.Ignored)
                            {
                                lineInUse[i] = false;
                            }
                            else
                            {
                                lineInUse[i] = true;
                            }
                            line.RemoteParty = call.Participant;
                            line.microphoneMuted = call.MicrophoneMuted;
                            callIdFound = true;
                            break;
                        }
                    }
                    if (!callIdFound)
                    {
                        logger.Write("AVAYAONEXV3: OnCallStatusChangedDel:call is not already existing- " + call.CallId);
                        // When no slot is free, the loop below stores nothing, but the line is
                        // still passed to UpdateCallState.
                        line = new CallStateHelperClass.PhoneLine(call.CallId);
                        line.RemoteParty = call.Participant;
                        line.microphoneMuted = call.MicrophoneMuted;
                        for (int j = 0; j < MAX_PHONELINES_ALLOWED; j++)
                        {
                            if (phoneLines[j] == null)
                            {
                                phoneLines[j] = line;
                                // A new call that arrives already ended is stored with its flag
                                // false, so the sweep below reports it and frees the slot in the
                                // same event.
                                lineInUse[j] = call.Participant.CallState != GaldeviaPipeAPI.CallStates.Failed &&
                                    call.Participant.CallState != GaldeviaPipeAPI.CallStates.Ended &&
                                    call.Participant.CallState != GaldeviaPipeAPI.CallStates.Ignored;
                                break;
                            }
                        }
                    }
                    UpdateCallState(line, line.Id);
                }
                // Sweep. Each call in a final state has already been updated above, so its slot is
                // released here.
                for (int i = 0; i < MAX_PHONELINES_ALLOWED; i++)
                {
                    if (!lineInUse[i] && phoneLines[i] != null)
                    {
                        logger.Write("AVAYAONEXV3: OnCallStatusChangedDel:phoneLine is no longer active- " + phoneLines[i].Id);
                        CallManager.FromSoftphoneCallEnded(phoneLines[i].Id);
                        phoneLines[i] = null;
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception stops the event partway, so the remaining calls and the sweep are
                // skipped until the next status event.
                logger.Write("AVAYAONEXV3: Failed to process events from AVAYAONEXV3." + ex.Message);
            }
        }
        /// <summary>
        /// Null after Dispose.
        /// </summary>
        private Timer connectRetryTimer;
        /// <summary>
        /// Prevents the disconnect and timeout handlers from restarting a timer that is already
        /// running. Connect sets it, and only Dispose clears it.
        /// </summary>
        private bool connectRetryTimerRunning;
        /// <summary>
        /// Does not contact the softphone. It reports not connected and starts the timer. Calling
        /// it again resets the 10-second delay.
        /// </summary>
        public void Connect()
        {
            try
            {
                StatusMessageDelegate("Make sure {0} is running and you are logged in");
                connectRetryTimer.Change(CONNECT_RETRY_INTERVAL_MS, CONNECT_RETRY_INTERVAL_MS);
                connectRetryTimerRunning = true;
            }
            catch (Exception connectException)
            {
                logger.Write("AVAYAONEXV3: SoftphoneAdaptor.Connect - Connect exception: " + connectException.Message);
            }
        }

        /// <summary>
        /// Unregisters only while connected, and always stops the retry timer; connectRetryTimerRunning
        /// stays set, so the disconnect event that Stop raises does not start it again. Unregister is
        /// sent before Stop, while the pipe is still started.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (galdeviaApi != null && isGaldeviaConnected)
                {
                    galdeviaApi.API_Unregister();
                    galdeviaApi.Stop();
                    isGaldeviaConnected = false;
                    CallManager.Softphone = null;
                    logger.Write("AVAYAONEXV3: SoftphoneAdaptor.Disconnect - Unregistered from Galdevia Communicator");
                    StatusMessageDelegate("Make sure {0} is running and you are logged in");
                }
                connectRetryTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            catch (Exception disconnectException)
            {
                logger.Write("AVAYAONEXV3: SoftphoneAdaptor.Disconnect - Disconnect failed. Exception: " + disconnectException.Message);
            }
        }
        /// <summary>
        /// Looks up the window only while no handle is cached. Then it shows the window with two
        /// show commands and asks for it to become the foreground window.
        /// </summary>
        public void BringInFocus()
        {
            if (hWndGaldeviaOneX == IntPtr.Zero)
            {
                hWndGaldeviaOneX = GetGaldeviaOneXWindowHandle();
            }

            if (hWndGaldeviaOneX != IntPtr.Zero)
            {
                Win32API.ShowWindowAsync(hWndGaldeviaOneX, 5);
                Win32API.ShowWindowAsync(hWndGaldeviaOneX, 9);
                Win32API.SetForegroundWindow(hWndGaldeviaOneX);
            }
            else
            {
                logger.Write("AVAYAONEXV3: SoftphoneAdaptor.BringInFocus - Unable to set the focus");
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        /// <summary>
        /// Only the retry timer is released. A second call returns at once, and disposing false
        /// only sets the flag.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                if (connectRetryTimer != null)
                {
                    try
                    {
                        connectRetryTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        connectRetryTimer.Dispose();
                    }
                    catch (Exception) { }
                    connectRetryTimer = null;
                    connectRetryTimerRunning = false;
                }
            }
            disposed = true;
        }

        /// <summary>
        /// These presence and device members do nothing. The integration part reports the matching
        /// capabilities as unsupported.
        /// </summary>
        public void UpdatePresence(bool inActiveCall) { }

        public void UpdatePresenceBasedOnSoftphoneAvailability() { }

        public void UpdatePresenceForIdleBusy(bool idleBusy) { }

        public void SetActiveDeviceOnSoftphone(string deviceId) { }

        public void CallControlDeviceChanged(string usbDevicePath, string device) { }

        public void AudioDeviceChanged(string name) { }

        /// <summary>
        /// Looks for a subkey whose name contains "Equinox" or "Galdevia IX Workplace", first under
        /// HKLM\Software\Galdevia, then under the Wow6432Node view. The first match returns true. A
        /// missing key is skipped because OpenSubKey returns null.
        /// </summary>
        public bool IsSoftphoneInstalled()
        {
            logger.Write("AVAYAONEXV3: SoftphoneAdaptor.IsSoftphoneInstalled - Searching the registry");
            var keyPath = "Software\\Galdevia";
            RegistryKey galdeviaSoftphonesRoot = Registry.LocalMachine.OpenSubKey(keyPath);
            string[] subKeys;
            if (galdeviaSoftphonesRoot != null)
            {
                subKeys = galdeviaSoftphonesRoot.GetSubKeyNames();
                // The subkey names are already copied into the array, so the key can be closed
                // before filtering. Contains is case-sensitive.
                galdeviaSoftphonesRoot.Close();
                var galdeviaSoftphones = subKeys.Where((subKey) => subKey.Contains("Equinox") || subKey.Contains("Galdevia IX Workplace"));
                foreach (var key in galdeviaSoftphones)
                {
                    logger.Write($"AVAYAONEXV3: SoftphoneAdaptor.IsSoftphoneInstalled - A softphone key found in HKEY_LOCAL_MACHINE\\{keyPath} found: " + key);
                    return true;
                }
            }

            keyPath = "Software\\Wow6432Node\\Galdevia";
            galdeviaSoftphonesRoot = Registry.LocalMachine.OpenSubKey(keyPath);
            if (galdeviaSoftphonesRoot != null)
            {
                subKeys = galdeviaSoftphonesRoot.GetSubKeyNames();
                galdeviaSoftphonesRoot.Close();
                var galdeviaSoftphones = subKeys.Where((subKey) => subKey.Contains("Equinox") || subKey.Contains("Galdevia IX Workplace"));
                foreach (var key in galdeviaSoftphones)
                {
                    logger.Write($"AVAYAONEXV3: SoftphoneAdaptor.IsSoftphoneInstalled - A softphone key found in HKEY_LOCAL_MACHINE\\{keyPath} found: " + key);
                    return true;
                }
            }

            logger.Write("AVAYAONEXV3: SoftphoneAdaptor.IsSoftphoneInstalled - Galdevia Equinox not found");
            return false;
        }


    }
}
