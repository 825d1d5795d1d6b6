/*
 * Connects to a desktop softphone through BriaAPIWrapper and keeps a fixed table of up to six
 * calls matched to the call lists the softphone reports. It forwards call, mute, audio device and
 * product name changes to the shared CallManager and to subscribers. Connect picks the pipe name
 * and websocket URL from the softphone found in the registry. The wrapper's connected,
 * disconnected and timeout events then drive state: on connect the client asks for a full status
 * snapshot and registers itself with CallManager, and on loss a timer retries Connect after ten
 * seconds and is recreated whenever that attempt throws. Connection, call and mute events are
 * queued to the thread pool with BeginInvoke, while audio device and product name events are
 * raised synchronously, and the command methods log failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using PrineFen.Integration.BriaSDK;
using static PrineFen.Integration.BriaSDK.CallStateHelperClass;
using System.Threading;
using SoftphoneIntegrationPartInterface;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32;

namespace PrineFen
{
    /**
    * Handle connection to MeltaFen Bria API and inform about any events from Bria. 
    */
    class BriaClient : ISoftphone
    {
        #region Constant fields
        /// <summary>
        /// Ten seconds, used as both the first delay and the repeat period of the reconnect timer;
        /// Reconnect disposes the timer on its first tick, so one timer normally fires once.
        /// </summary>
        private const int CONNECT_RETRY_INTERVAL_MS = 10000;
        /// <summary>
        /// Upper bound on tracked concurrent calls; sets the size of phoneLines and of the
        /// per-event flag array in OnCallStatusChangedDel.
        /// </summary>
        private const int MAX_PHONELINES_ALLOWED = 6;
        #endregion

        #region Fields
        /// <summary>
        /// Set true only in OnConnectionEstablishedDel and cleared on disconnect, timeout or
        /// Disconnect; it keeps repeated connected events from re-running the status requests and
        /// decides whether Disconnect stops the wrapper.
        /// </summary>
        private bool isBriaConnected = false;
        /// <summary>
        /// Non-null while a reconnect is pending; each place that schedules a retry checks it
        /// first, so a second retry is not scheduled while one is waiting.
        /// </summary>
        private Timer connectRetryTimer = null;
        /// <summary>
        /// Slots for tracked calls, where a null entry is a free slot; a call keeps its slot index
        /// while it stays in the softphone's call lists, and edits are serialized by locking this
        /// array.
        /// </summary>
        private readonly PhoneLine[] phoneLines = new PhoneLine[MAX_PHONELINES_ALLOWED];

        /// <summary>
        /// Receives the user-facing connection status text, NOTCONNECTED or CONNECTED.
        /// </summary>
        private readonly UpdateStatusMessageDelegate statusMessageDelegate;
        /// <summary>
        /// Shared CallManager singleton that receives softphone state through its FromSoftphone
        /// calls and learns through SetSoftphone whether this client is usable.
        /// </summary>
        private readonly CallManager callManager;

        private readonly BriaAPIWrapper briaApi;
        /// <summary>
        /// These delegate fields wrap the private handlers so the wrapper event handlers can start
        /// them asynchronously with BeginInvoke.
        /// </summary>
        private readonly OnConnectedDelegate onConnectedDelegate;
        private readonly OnTimeoutDelegate onTimeoutDelegate;
        private readonly OnDisconnectedDelegate onDisconnectedDelegate;
        private readonly OnCallStatusDelegate onCallStatusDelegate;
        private readonly OnAudioPropertiesStatusDelegate onAudioPropertiesStatusDelegate;

        /// <summary>
        /// Saved by Connect so Reconnect, which runs as a timer callback with no arguments of its
        /// own, can reconnect with the same handle.
        /// </summary>
        private IntPtr ourWindowHandle = IntPtr.Zero;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the wrapper and attaches every handler before any Connect call, so events raised
        /// as soon as Start runs are received; nothing connects here, and the caller must call
        /// Connect.
        /// </summary>
        public BriaClient(UpdateStatusMessageDelegate statusMessageDelegate)
        {
            this.statusMessageDelegate = statusMessageDelegate;
            callManager = CallManager.Instance;

            briaApi = new BriaAPIWrapper();            

            onConnectedDelegate = new OnConnectedDelegate(OnConnectionEstablishedDel);
            onTimeoutDelegate = new OnTimeoutDelegate(OnConnectionTimeOutDel);
            onDisconnectedDelegate = new OnDisconnectedDelegate(OnConnectionDisconnectedDel);
            onCallStatusDelegate = new OnCallStatusDelegate(OnCallStatusChangedDel);
            onAudioPropertiesStatusDelegate = new OnAudioPropertiesStatusDelegate(OnAudioPropertiesStatusDel);

            // Connected, disconnected, timeout, call and audio property events go through the
            // asynchronous delegates created above; system information and device change events
            // are handled inline.
            briaApi.OnCallStatus += OnCallStatus;
            briaApi.OnAudioPropertiesStatus += OnAudioPropertiesStatus;
            briaApi.OnSystemInformationStatus += OnSofthoneNameUpdateStatus;
            briaApi.OnAudioDeviceChangeStatus += OnAudioDeviceChangeStatus;
            briaApi.OnTimeout += OnTimeout;
            briaApi.OnDisconnected += OnDisconnected;
            briaApi.OnConnected += OnConnected;
        }
        #endregion

        /// <summary>
        /// Each connection event handler only queues its work on the thread pool and returns, so
        /// the wrapper's event thread is not held while status requests and CallManager updates
        /// run.
        /// </summary>
        private void OnConnected(object sender, EventArgs eventArgs)
        {
            onConnectedDelegate.BeginInvoke(null, null);
        }

        private void OnDisconnected(object sender, EventArgs eventArgs)
        {
            onDisconnectedDelegate.BeginInvoke(null, null);
        }

        private void OnTimeout(object sender, EventArgs eventArgs)
        {
            onTimeoutDelegate.BeginInvoke(null, null);
        }

        /// <summary>
        /// Runs on a thread-pool thread after the wrapper reports a lost connection: marks the
        /// client disconnected, tells CallManager to drop this softphone, and schedules a reconnect
        /// unless one is already pending.
        /// </summary>
        private void OnConnectionDisconnectedDel()
        {
            isBriaConnected = false;
            statusMessageDelegate.Invoke(NOTCONNECTED);
            callManager.SetSoftphone(null);
            Logger.Write("MELTAFENBRIA Disconnected from MeltaFen Bria.");
            if (connectRetryTimer == null)
            {
                connectRetryTimer = new Timer(Reconnect, null, CONNECT_RETRY_INTERVAL_MS, CONNECT_RETRY_INTERVAL_MS);
            }
        }

        /// <summary>
        /// Same as a disconnect, except that the CallManager registration is left as it is and
        /// nothing is logged; a retry is scheduled if none is pending.
        /// </summary>
        private void OnConnectionTimeOutDel()
        {
            isBriaConnected = false;
            statusMessageDelegate.Invoke(NOTCONNECTED);            
            if (connectRetryTimer == null)
            {
                connectRetryTimer = new Timer(Reconnect, null, CONNECT_RETRY_INTERVAL_MS, CONNECT_RETRY_INTERVAL_MS);
            }
        }

        /// <summary>
        /// Reports CONNECTED on every connected event, but only the first one after a disconnect
        /// requests system information, audio properties, call options, call status and audio
        /// devices, whose replies come back through the wrapper event handlers. The client counts
        /// as connected and registers with CallManager even if those requests throw.
        /// </summary>
        private void OnConnectionEstablishedDel()
        {
            statusMessageDelegate.Invoke(CONNECTED);
            if (briaApi != null && !isBriaConnected)
            {
                try
                {
                    // After successful connection update the latest audio, call and softphone state
                    briaApi.RequestSystemInformation();
                    briaApi.RequestAudioPropertiesStatus();                    
                    briaApi.RequestCallOptionsStatus();                    
                    briaApi.RequestCallStatus();
                    briaApi.RequestAudioDevices();                    
                }
                catch (Exception)
                {
                    Logger.Write("MELTAFENBRIA Failed to acquire softphone status.");
                }
                isBriaConnected = true;
                callManager.SetSoftphone(this);
                Logger.Write("MELTAFENBRIA Connected to MeltaFen Bria.");
            }
        }

        private void OnAudioPropertiesStatus(object sender, BriaAPIWrapper.AudioPropertiesStatusEventArgs eventArgs)
        {
            onAudioPropertiesStatusDelegate.BeginInvoke(eventArgs, null, null);
        }

        private void OnCallStatus(object sender, BriaAPIWrapper.CallStatusEventArgs eventArgs)
        {
            onCallStatusDelegate.BeginInvoke(eventArgs, null, null);
        }

        /// <summary>
        /// Unlike the call and mute events, this and the next handler run synchronously on the
        /// wrapper's thread and pass the device list or product name straight to this class's
        /// subscribers.
        /// </summary>
        private void OnAudioDeviceChangeStatus(object sender, BriaAPIWrapper.AudioDeviceChangeStatusEventArgs eventArgs)
        {
            OnAudioDeviceStatusUpdate.Invoke(this, new OnAudioDeviceStatusUpdateArgs(eventArgs.DeviceDetails));
        }

        private void OnSofthoneNameUpdateStatus(object sender, BriaAPIWrapper.SystemInformationStatusEventArgs eventArgs)
        {
           OnSoftphoneNameUpdate.Invoke(this, new OnSoftphoneNameUpdateArgs(eventArgs.ProductName));
        }

        /// <summary>
        /// Passes the softphone's microphone mute state to CallManager; a null args is ignored and
        /// any exception is logged.
        /// </summary>
        private void OnAudioPropertiesStatusDel(BriaAPIWrapper.AudioPropertiesStatusEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    // Update headset mute state from Bria
                    callManager.FromSoftphoneMicrophoneMute(args.IsMicrophoneMuted);
                }
            }
            catch (Exception e)
            {
                Logger.Write("MELTAFENBRIA Failed to process mute event from MeltaFen Bria." + e.Message);
            }
        }

        /// <summary>
        /// Reconciles phoneLines with the full call list of one status event: tracked calls keep
        /// their slot and get their parties rebuilt, new calls take the first free slot, and each
        /// slot not seen in this event is reported as ended and freed. Example: slots 0=A and 1=B
        /// with an event listing A and C; A keeps slot 0, C goes to slot 2 because B still holds
        /// slot 1 at that point, then B is ended, slot 1 is cleared, and UpdateCallState runs for A
        /// and C.
        /// </summary>
        private void OnCallStatusChangedDel(BriaAPIWrapper.CallStatusEventArgs args)
        {
            // The lock covers the whole try block, so two queued status events cannot interleave
            // their edits of phoneLines.
            lock (phoneLines)
            try
            {
                // One flag per slot, set when the slot holds a call listed in this event; slots
                // left false are ended below.
                bool[] updatedPhoneLines = new bool[MAX_PHONELINES_ALLOWED];

                foreach (var call in args.CallList)
                {
                    bool matchFound = false;
                    PhoneLine line = null;

                    // Search for already present call
                    for (int i = 0; i < MAX_PHONELINES_ALLOWED; i++)
                    {
                        line = phoneLines[i];
                        if (line != null && line.Id == call.CallId)
                        {
                            // Parties are cleared and rebuilt from the event so a party missing
                            // from the new list does not linger.
                            line.RemoteParties.Clear();
                            updatedPhoneLines[i] = true;
                            matchFound = true;
                            break;
                        }
                    }

                    // New call, add it to the list
                    if (!matchFound)
                    {
                        line = new PhoneLine(call.CallId);

                        for (int i = 0; i < MAX_PHONELINES_ALLOWED; i++)
                        {
                            if (phoneLines[i] == null)
                            {
                                phoneLines[i] = line;
                                updatedPhoneLines[i] = true;
                                break;
                            }
                        }
                    }

                    // Update the state for all the phone lines
                    line.HoldState = call.HoldState;
                    // IsRinging is rewritten for each party, so it ends true only when the line
                    // has exactly one party and that party is Initiating; with two parties the
                    // second sees Count of 2 and sets it false.
                    foreach (BriaAPIWrapper.CallParticipant participant in call.ParticipantList)
                    {
                        RemoteParty party = new RemoteParty();
                        party.Number = participant.Number;
                        party.DisplayName = participant.DisplayName;
                        party.TimeInitiated = participant.TimeInitiated;
                        party.State = participant.CallState;

                        line.RemoteParties.Add(party);

                        if ((line.RemoteParties.Count == 1) && (party.State == BriaAPIWrapper.CallStates.Initiating))
                        {
                            line.IsRinging = true;
                        }
                        else
                        {
                            line.IsRinging = false;
                        }
                    }
                }

                // End the phonelines for unused calls.
                for (var i = 0; i < MAX_PHONELINES_ALLOWED; i++)
                {
                    // A slot not listed in this event holds a call the softphone no longer
                    // reports, so CallManager is told it ended before the slot is freed; empty
                    // slots are simply reset to null.
                    if (!updatedPhoneLines[i])
                    {
                        if (phoneLines[i] != null)
                        {
                            callManager.FromSoftphoneCallEnded(phoneLines[i].Id);
                        }
                        phoneLines[i] = null;
                    }
                }

                // Runs after the ending pass, so CallManager hears about ended calls before the
                // state updates for the remaining ones.
                for (var i = 0; i < MAX_PHONELINES_ALLOWED; i++)
                {
                    if (phoneLines[i] != null)
                    {
                        UpdateCallState(phoneLines[i], phoneLines[i].Id);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write("MELTAFENBRIA Failed to process events from MeltaFen Bria." + e.Message);
            }
        }

        #region ISoftphone members
        public event EventHandler<OnAudioDeviceStatusUpdateArgs> OnAudioDeviceStatusUpdate;
        public event EventHandler<OnSoftphoneNameUpdateArgs> OnSoftphoneNameUpdate;
        /// <summary>
        /// Timer callback that disposes and clears the pending timer before calling Connect, so a
        /// failure inside Connect can schedule a fresh timer through its own catch; a tick that
        /// finds the field already null does nothing.
        /// </summary>
        private void Reconnect(object state)
        {
            try
            {
                if (connectRetryTimer != null)
                {
                    connectRetryTimer.Dispose();
                    connectRetryTimer = null;
                    Connect(ourWindowHandle);
                }
            }
            catch (Exception e)
            {
                statusMessageDelegate.Invoke(NOTCONNECTED);
                Logger.Write("MELTAFENBRIA Failed to connect MeltaFen Bria." + e.Message);
            }
        }

        /// <summary>
        /// Status strings sent through statusMessageDelegate.
        /// </summary>
        public const string NOTCONNECTED = "Make sure the softphone is running and you are logged in";
        public const string NOHEADSET = "No headset available";
        public const string CONNECTED = "Connected";
        /// <summary>
        /// Names compared with InstalledSoftphoneName in Connect; GetInstalledSoftphoneName returns
        /// the first two and the third.
        /// </summary>
        private const string MELTAFENBRIA = "MeltaFen Bria";
        private const string MELTAFENXLITE = "MeltaFen X-Lite";
        private const string MELTAFENBRANDED = "UC Softphone";
        /// <summary>
        /// Default endpoints passed to the wrapper's Start; in Connect's default branch, values in
        /// the override registry key may replace them.
        /// </summary>
        private const string DEFAULT_WEBSOCKET_URL = "wss://cpclientapi.softphone.com:9002/meltafen/socketapi/v1";
        private const string DEFAULT_PIPE_NAME = "apipipe";
        /// <summary>
        /// Registry paths read by GetInstalledSoftphoneName and Connect; the override key under the
        /// current user wins over every other check.
        /// </summary>
        private const string OVERRIDE_BRANDED_SOFTPHONE_KEY = @"Software\Fenlario\Integration\TypeC";
        private const string BRIA_KEY = @"Software\MeltaFen\Bria 4";
        private const string XLITE_KEY = @"Software\MeltaFen\X-Lite";
        private static readonly string[] BRANDED_PROBE_KEYS = {
            @"Software\MeltaFen\DesktopApi",
            @"Software\Softphone\DesktopApi",
        };

        /// <summary>
        /// Computed once, when the class's static members are initialized, so later registry
        /// changes are not seen by Connect in this process; it relies on BRANDED_PROBE_KEYS being
        /// initialized earlier in textual order.
        /// </summary>
        public static string InstalledSoftphoneName { get; } = GetInstalledSoftphoneName();

        /// <summary>
        /// Maps the first remote party's state to one CallManager notification: Initiating gives an
        /// incoming call with the display name, Connecting an outgoing call with the number,
        /// Connected on hold or in progress, and Failed or Ended a call ended. Other states, and
        /// lines with no parties, send nothing.
        /// </summary>
        private void UpdateCallState(PhoneLine line, string callId)
        {
            try
            {
                if (line == null)
                {
                    callManager.FromSoftphoneCallEnded(callId);
                }
                else if (line.RemoteParties.Count > 0)    // Call is in progress
                {
                    RemoteParty party = line.RemoteParties[0];
                    if (party.State == BriaAPIWrapper.CallStates.Initiating)
                    {
                        // Headset not picking up events in a timely manner, so sending it every time.
                        callManager.FromSoftphoneIncomingCall(callId, party.DisplayName);
                    }
                    else if (party.State == BriaAPIWrapper.CallStates.Connecting)
                    {
                        callManager.FromSoftphoneOutgoingCall(callId, party.Number);
                    }
                    else if (party.State == BriaAPIWrapper.CallStates.Connected)
                    {
                        // Only a local hold maps to on hold; any other hold state on a connected
                        // call is reported as in progress.
                        if (line.HoldState == BriaAPIWrapper.HoldStates.LocalHold)
                        {
                            callManager.FromSoftphoneCallOnHold(callId);
                        }
                        else
                        {
                            callManager.FromSoftphoneCallInProgress(callId);
                        }
                    }
                    else if ((party.State == BriaAPIWrapper.CallStates.Failed) ||
                             (party.State == BriaAPIWrapper.CallStates.Ended))
                    {
                        callManager.FromSoftphoneCallEnded(callId);
                    }
                }
            }
            catch(Exception e)
            {
                Logger.Write("MELTAFENBRIA Error in processing call states from softphone." + e.Message);
            }
        }

        /// <summary>
        /// Picks the pipe name and websocket URL from InstalledSoftphoneName and starts the
        /// wrapper; success arrives later through the connected event, so the status is set to
        /// NOTCONNECTED first. A null name, when no softphone was detected, takes the default
        /// branch, and if Start throws a retry is scheduled unless one is pending.
        /// </summary>
        public void Connect(IntPtr ourWindowHandle)
        {
            try
            {
                this.ourWindowHandle = ourWindowHandle;
                statusMessageDelegate.Invoke(NOTCONNECTED);                
                if (briaApi != null)
                {
                    switch (InstalledSoftphoneName)
                    {
                        case MELTAFENBRIA:
                            briaApi.Start(DEFAULT_PIPE_NAME, DEFAULT_WEBSOCKET_URL);
                            break;

                        case MELTAFENXLITE:
                            briaApi.Start("apixlite", DEFAULT_WEBSOCKET_URL);
                            break;

                        default:
                            string pipeName = DEFAULT_PIPE_NAME;
                            string websocketUrl = DEFAULT_WEBSOCKET_URL;

                            // Pipe and Url values under the override key replace the defaults, and
                            // a missing value falls back to the default.
                            RegistryKey overrideRegistryKey = Registry.CurrentUser.OpenSubKey(OVERRIDE_BRANDED_SOFTPHONE_KEY, false);
                            if (overrideRegistryKey != null)
                            {
                                pipeName = (string)overrideRegistryKey.GetValue("Pipe", DEFAULT_PIPE_NAME);
                                websocketUrl = (string)overrideRegistryKey.GetValue("Url", DEFAULT_WEBSOCKET_URL);
                            }

                            briaApi.Start(pipeName, websocketUrl);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write("MELTAFENBRIA Connect Excpetion " + e.Message);
                if (connectRetryTimer == null)
                {
                    connectRetryTimer = new Timer(Reconnect, null, CONNECT_RETRY_INTERVAL_MS, CONNECT_RETRY_INTERVAL_MS);
                }
            }
        }

        /// <summary>
        /// Cancels any pending retry before stopping the wrapper, so no retry tick is left
        /// scheduled by this client.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (connectRetryTimer != null)
                {
                    connectRetryTimer.Dispose();
                    connectRetryTimer = null;
                }
                // The API is not stopped while the client is only connecting; isBriaConnected becomes
                // true only after OnConnectionEstablishedDel runs.
                if (briaApi != null && isBriaConnected)
                {
                    briaApi.Stop();
                    isBriaConnected = false;
                }
            }
            catch (Exception e)
            {
                Logger.Write("MELTAFENBRIA Failed to disconnect client." + e.Message);
            }
        }

        /// <summary>
        /// The command methods from here share one pattern: if the wrapper exists, send the
        /// request, and log any exception instead of passing it to the caller.
        /// </summary>
        public void AcceptCall(string incomingCallId)
        {
            try
            {
                if (briaApi != null)
                {
                    briaApi.RequestAnswerCall(incomingCallId, false);
                }
            }
            catch (Exception e)
            {
                Logger.Write("MELTAFENBRIA Unable to answer call." + e.Message);
            }
        }

        /// <summary>
        /// Rejecting an incoming call uses the same end-call request as EndCall.
        /// </summary>
        public void RejectCall(string rejetcCallId)
        {
            try
            {
                if (briaApi != null)
                {
                    briaApi.RequestEndCall(rejetcCallId);
                }
            }
            catch (Exception e)
            {
              Logger.Write("MELTAFENBRIA Unable to reject call." + e.Message);
            }
        }

        public void Dial(string number)
        {
            try
            {
                if (briaApi != null)
                {
                  briaApi.RequestPlaceCall(number, BriaAPIWrapper.CallTypes.audio);                  
                }
            }
            catch (Exception e)
            {
              Logger.Write("MELTAFENBRIA Unable to dial call." + e.Message);
            }
        }

        /// <summary>
        /// Sends the same place-call request as Dial; the caller supplies the number to redial.
        /// </summary>
        public void ReDial(string redialNumber)
        {
          try
          {
            if (briaApi != null)
            {
              briaApi.RequestPlaceCall(redialNumber, BriaAPIWrapper.CallTypes.audio);
            }
          }
          catch (Exception e)
          {
            Logger.Write("MELTAFENBRIA Unable to redial call." + e.Message);
          }
        }

        public void EndCall(string endCallId)
        {
            try
            {
                if (briaApi != null)
                {
                  briaApi.RequestEndCall(endCallId);
                }
            }
            catch (Exception e)
            {
              Logger.Write("MELTAFENBRIA Unable to end call." + e.Message);
            }
        }

        public void SetMicrophoneMute(bool muted)
        {
            try
            {
                if (briaApi != null)
                {
                    briaApi.RequestSetMicrophoneMute(muted);
                }
            }
            catch (Exception e)
            {
              Logger.Write("MELTAFENBRIA Unable to mute/unmute call." + e.Message);
            }
        }

        public void SetCallOnHold(string holdCallId)
        {
            try
            {
                if (briaApi != null)
                {
                  briaApi.RequestPutCallOnHold(holdCallId);
                }
            }
            catch (Exception e)
            {
              Logger.Write("MELTAFENBRIA Unable to hold call." + e.Message);
            }
        }

        public void ResumeHeldCall(string resumeCallId)
        {
            try
            {
                if (briaApi != null)
                {
                  briaApi.RequestResumeCall(resumeCallId);
                }
            }
            catch (Exception e)
            {
              Logger.Write("MELTAFENBRIA Unable to resume call." + e.Message);
            }
        }

        public void SetPhoneKeyNumber(char key)
        {
            try
            {
                if (briaApi != null)
                {
                    briaApi.RequestSendDTMF(key);
                }
            }
            catch (Exception e)
            {
                Logger.Write("MELTAFENBRIA Unable to send DTMF digits." + e.Message);
            }
        }

        public void BringInFocus()
        {
            try
            {
                if (briaApi != null)
                {
                  briaApi.RequestBringPhoneToFront();
                }
            }
            catch (Exception e)
            {
              Logger.Write("MELTAFENBRIA Unable to bring in focus." + e.Message);
            }
        }

        public void GetAudioDevices()
        {
            try
            {
                if (briaApi != null)
                {
                    briaApi.RequestAudioDevices();                    
                }
            }
            catch (Exception e)
            {
                Logger.Write("MELTAFENBRIA Unable to get audio devices." + e.Message);
            }
        }

        /// <summary>
        /// Checks the registry in a fixed order and returns the first match: the override key's
        /// Name value, then BRIA_KEY, then XLITE_KEY, then any of BRANDED_PROBE_KEYS under the
        /// local machine. Returns null when nothing matches or a registry call throws.
        /// </summary>
        private static string GetInstalledSoftphoneName()
        {
          try
          {
            RegistryKey overrideRegistryKey = Registry.CurrentUser.OpenSubKey(OVERRIDE_BRANDED_SOFTPHONE_KEY, false);
            if (overrideRegistryKey != null)
            {
              Logger.Write(@"MELTAFENBRIA Registry key exist: " + OVERRIDE_BRANDED_SOFTPHONE_KEY);
              // Returns whatever Name holds, which may be null or a name none of the constants
              // match; Connect then takes its default branch and reads Pipe and Url from this same
              // key.
              return overrideRegistryKey.GetValue("Name") as string;
            }

            RegistryKey brialocalKey = Registry.CurrentUser.OpenSubKey(BRIA_KEY, false);
            if (brialocalKey != null)
            {
              RegistryKey bria4key = Registry.LocalMachine.OpenSubKey(BRIA_KEY, false);
              // The key must exist under the current user, and under the local machine it must
              // have more than one subkey; the current-user key alone is not enough. X-Lite below
              // uses the same test.
              if ((bria4key != null) && (bria4key.SubKeyCount > 1))
              {
                Logger.Write("MELTAFENBRIA is installed");
                return MELTAFENBRIA;
              }
            }

            RegistryKey xlitelocalKey = Registry.CurrentUser.OpenSubKey(XLITE_KEY, false);
            if (xlitelocalKey != null)
            {
              RegistryKey xlite4key = Registry.LocalMachine.OpenSubKey(XLITE_KEY, false);
              if ((xlite4key != null) && (xlite4key.SubKeyCount > 1))
              {
                Logger.Write("MELTAFENBRIA X-Lite is installed");
                return MELTAFENXLITE;
              }
            }

            // MELTAFENBRANDED
            foreach (string key in BRANDED_PROBE_KEYS)
            {
              RegistryKey softphone32key = Registry.LocalMachine.OpenSubKey(key);
              if (softphone32key != null)
              {
                Logger.Write(@"MELTAFENBRIA Registry key exist: " + key);
                softphone32key.Close();
                return MELTAFENBRANDED;
              }
            }
          }
          catch (Exception ex) 
          {
            Logger.Write(@"MELTAFENBRIA got an exception in GetInstalledSoftphoneName(): " + ex.Message);
          }

          Logger.Write("MELTAFENBRIA Did not find any Meltafen (Bria 4, X-Lite or branded) softphones");
          // No instance of softphone installed
          return null;
        }

        /// <summary>
        /// Carries the device list from an audio device change event to OnAudioDeviceStatusUpdate
        /// subscribers.
        /// </summary>
        public class OnAudioDeviceStatusUpdateArgs : EventArgs
        {
            public OnAudioDeviceStatusUpdateArgs(List<BriaAPIWrapper.DeviceDetails> deviceDetails)
            {
                DeviceDetails = deviceDetails;
            }

            public List<BriaAPIWrapper.DeviceDetails> DeviceDetails { get; private set; }
        }

        /// <summary>
        /// Carries the product name from a system information event to OnSoftphoneNameUpdate
        /// subscribers.
        /// </summary>
        public class OnSoftphoneNameUpdateArgs : EventArgs
        {
            public OnSoftphoneNameUpdateArgs(string softphoneName)
            {
                SoftphoneName = softphoneName;
            }

            public string SoftphoneName { get; private set; }
        }
        #endregion

        /// <summary>
        /// Signatures of the private handlers, used only to start them on the thread pool through
        /// BeginInvoke.
        /// </summary>
        private delegate void OnConnectedDelegate();
        private delegate void OnTimeoutDelegate();
        private delegate void OnDisconnectedDelegate();        
        private delegate void OnCallStatusDelegate(BriaAPIWrapper.CallStatusEventArgs args);
        private delegate void OnAudioPropertiesStatusDelegate(BriaAPIWrapper.AudioPropertiesStatusEventArgs args);        
    }
}
