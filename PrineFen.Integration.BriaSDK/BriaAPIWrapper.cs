/*
 * Lets callers drive a Bria softphone over one of two transports, a WebSocket client or a named
 * pipe client. Requests are HTTP-style text messages with XML bodies, and the XML replies come
 * back as typed .NET events. Public Request* methods clamp or translate their arguments and pass
 * them to private API_* builders, which wrap the body with ConstructApiMessage (adding the next
 * transaction ID) and hand it to SendMessage. Incoming text goes from the transport's
 * OnReceivedMessage through BriaMessageParser into ParseIncomingMessage, which sends responses to
 * a Handle* method per status type, status-change events to an automatic status request, and
 * errors to OnErrorReceived. Start must run before requests have a client to go to; StartClient
 * and StopClient own the two client fields and every handler subscription on them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using PrineFen.Integration.BriaSDK;
using Logger = Microsoft.Practices.EnterpriseLibrary.Logging.Logger;

namespace PrineFen.Integration.BriaSDK
{
    /// <summary>
    /// Wraps the Bria client API in CLR calls
    /// </summary>
    public class BriaAPIWrapper
    {
        #region public types

        /// <summary>
        /// Passed to OnStatusChanged subscribers, who all share one instance; a subscriber that
        /// sets Handled to true stops HandleStatusChangeEvent from requesting the changed status
        /// itself.
        /// </summary>
        public class StatusChangedEventArgs : EventArgs
        {
            public StatusChangedEventArgs(StatusTypes statusType)
            {
                // Starts false so that, with no subscriber or none that claims the change, the
                // wrapper requests the new status automatically.
                Handled = false;
                StatusType = statusType;
            }

            public StatusTypes StatusType { get; private set; }
            public bool Handled { get; set; }
        }

        /// <summary>
        /// Snapshot of a phone status response built by HandlePhoneStatus; any field missing from
        /// the response arrives here as false, Disabled, zero or null.
        /// </summary>
        public class PhoneStatusEventArgs : EventArgs
        {
            public PhoneStatusEventArgs(
                bool isReady,
                bool callsAllowed,
                AccountStates accountStatus,
                short errorCode,
                short maxLines,
                string noCallsReason)
            {
                IsReady = isReady;
                CallsAllowed = callsAllowed;
                AccountStatus = accountStatus;
                // ErrorCode holds the response's accountFailureCode value, not a code from an
                // error message, which goes through ErrorReceivedEventArgs instead.
                ErrorCode = errorCode;
                MaxLines = maxLines;
                CallsNotAllowedReason = noCallsReason;
            }

            public bool IsReady { get; private set; }
            public bool CallsAllowed { get; private set; }
            public AccountStates AccountStatus { get; private set; }
            public short ErrorCode { get; private set; }
            public short MaxLines { get; private set; }
            public string CallsNotAllowedReason { get; private set; }
        }

        /// <summary>
        /// One participant of a call as parsed by HandleCallStatus; TimeInitiated is the raw number
        /// from the response, 0 when the key was missing.
        /// </summary>
        public class CallParticipant
        {
            public CallParticipant(string number,
                string displayName,
                CallStates callState,
                long timeInitiated)
            {
                Number = number;
                DisplayName = displayName;
                CallState = callState;
                TimeInitiated = timeInitiated;
            }

            public string Number { get; private set; }
            public string DisplayName { get; private set; }
            public CallStates CallState { get; private set; }
            public long TimeInitiated { get; private set; }
        }

        /// <summary>
        /// One entry of a call status response, grouping its id, hold state and participants.
        /// </summary>
        public class Call
        {
            public Call(string callId,
                        HoldStates holdState,
                        List<CallParticipant> participantList)
            {
                CallId = callId;
                HoldState = holdState;
                // Copies the list, so later changes to the caller's list don't reach this call; a
                // null list makes the List constructor throw ArgumentNullException.
                ParticipantList = new List<CallParticipant>(participantList);
            }

            public string CallId { get; private set; }
            public HoldStates HoldState { get; private set; }
            public List<CallParticipant> ParticipantList { get; private set; }
        }

        public class CallStatusEventArgs : EventArgs
        {
            public CallStatusEventArgs(List<Call> callList)
            {
                // Shallow copy: the list itself is new, but the Call objects in it are the same
                // instances the handler built.
                CallList = new List<Call>(callList);
            }

            public List<Call> CallList { get; private set; }
        }

        /// <summary>
        /// Call option flags from a callOptions response; HandleCallOptionsStatus sets each one
        /// true only for the exact text enabled.
        /// </summary>
        public class CallOptionsStatusEventArgs : EventArgs
        {
            public CallOptionsStatusEventArgs(
                bool anonymousEnabled,
                bool lettersToNumbersEnabled,
                bool autoAnswerEnabled)
            {
                IsAnonymousEnabled = anonymousEnabled;
                IsLettersToNumbersEnabled = lettersToNumbersEnabled;
                IsAutoAnswerEnabled = autoAnswerEnabled;
            }

            public bool IsAnonymousEnabled { get; private set; }
            public bool IsLettersToNumbersEnabled { get; private set; }
            public bool IsAutoAnswerEnabled { get; private set; }
        }

        /// <summary>
        /// Audio state from an audioProperties response; volumes are the numbers the response sent,
        /// 0 when absent, with no clamping on this side.
        /// </summary>
        public class AudioPropertiesStatusEventArgs : EventArgs
        {
            public AudioPropertiesStatusEventArgs(bool speakerMode,
                                  bool speakerMuted,
                                  bool microphoneMuted,
                                  short speakerVolume,
                                  short microphoneVolume)
            {
                IsSpeakerModeEnabled = speakerMode;
                IsSpeakerMuted = speakerMuted;
                IsMicrophoneMuted = microphoneMuted;
                SpeakerVolume = speakerVolume;
                MicrophoneVolume = microphoneVolume;
            }

            public bool IsSpeakerModeEnabled { get; private set; }
            public bool IsSpeakerMuted { get; private set; }
            public bool IsMicrophoneMuted { get; private set; }
            public short SpeakerVolume { get; private set; }
            public short MicrophoneVolume { get; private set; }
        }

        public class SystemInformationStatusEventArgs : EventArgs
        {
            public SystemInformationStatusEventArgs(string productName)
            {
                ProductName = productName;
            }

            public string ProductName { get; private set; }
        }

        /// <summary>
        /// One audio device from a device configuration response; when built by
        /// HandleAudioDeviceChangeStatus, Role holds the device's selected Mode value and is never
        /// ringOn.
        /// </summary>
        public class DeviceDetails
        {
            public DeviceDetails(string deviceName, string role, string type)
            {
                DeviceName = deviceName;
                Role = role;
                Type = type;
            }

            public string DeviceName { get; private set; }
            public string Role { get; private set; }
            public string Type { get; private set; }
        }

        public class AudioDeviceChangeStatusEventArgs : EventArgs
        {
            public AudioDeviceChangeStatusEventArgs(List<DeviceDetails> deviceDetails)
            {
                // Unlike the other list-carrying args classes, this one keeps the list it is given
                // rather than copying it.
                DeviceDetails = deviceDetails;
            }

            public List<DeviceDetails> DeviceDetails { get; private set; }
        }

        public class MissedCallsStatusEventArgs : EventArgs
        {
            public MissedCallsStatusEventArgs(int count)
            {
                Count = count;
            }

            public int Count { get; private set; }
        }

        /// <summary>
        /// When built by HandleVoiceMailStatus, HasNewVoiceMail is derived from Count being
        /// non-zero rather than read from the response.
        /// </summary>
        public class VoiceMailInfo
        {
            public VoiceMailInfo(short accountId,
                                  string accountName,
                                  int count,
                                  bool hasNewVoiceMail)
            {
                AccountId = accountId;
                AccountName = accountName;
                Count = count;
                HasNewVoiceMail = hasNewVoiceMail;
            }

            public short AccountId { get; private set; }
            public string AccountName { get; private set; }
            public int Count { get; private set; }
            public bool HasNewVoiceMail { get; private set; }
        }

        public class VoiceMailStatusEventArgs : EventArgs
        {
            public VoiceMailStatusEventArgs(List<VoiceMailInfo> voiceMailInfoList)
            {
                VoiceMailInfoList = new List<VoiceMailInfo>(voiceMailInfoList);
            }

            public List<VoiceMailInfo> VoiceMailInfoList { get; private set; }
        }

        /// <summary>
        /// Duration and TimeInitiated are the raw numbers from the response, 0 when their keys were
        /// missing.
        /// </summary>
        public class CallHistoryItem
        {
            public CallHistoryItem(CallHistoryEntryTypes type, string number, string displayName, int duration, long timeInitiated)
            {
                Type = type;
                Number = number;
                DisplayName = displayName;
                Duration = duration;
                TimeInitiated = timeInitiated;
            }

            public CallHistoryEntryTypes Type { get; private set; }
            public string Number { get; private set; }
            public string DisplayName { get; private set; }
            public int Duration { get; private set; }
            public long TimeInitiated { get; private set; }
        }

        public class CallHistoryStatusEventArgs : EventArgs
        {
            public CallHistoryStatusEventArgs(List<CallHistoryItem> callHistoryItemList)
            {
                CallHistoryItemList = new List<CallHistoryItem>(callHistoryItemList);
            }

            public List<CallHistoryItem> CallHistoryItemList { get; private set; }
        }

        public class SystemSettingsStatusEventArgs : EventArgs
        {
            public SystemSettingsStatusEventArgs(CallTypes defaultCallType, bool callRightAwayOnceNumberSelected)
            {
                DefaultCallType = defaultCallType;
                CallRightAwayOnceNumberSelected = callRightAwayOnceNumberSelected;
            }

            public CallTypes DefaultCallType { get; private set; }
            public bool CallRightAwayOnceNumberSelected { get; private set; }
        }

        /// <summary>
        /// Raised for every message the parser classifies as an error, carrying its code, text and
        /// transaction ID as the parser reported them.
        /// </summary>
        public class ErrorReceivedEventArgs : EventArgs
        {
            public ErrorReceivedEventArgs(int errorCode, string errorText, string transactionId)
            {
                ErrorCode = errorCode;
                ErrorText = errorText;
                TransactionId = transactionId;
            }
            
            public int ErrorCode { get; private set; }
            public string ErrorText{ get; private set; }
            public string TransactionId { get; private set; }
        }

        #endregion

        #region public functions

        /// <summary>
        /// Passes a fixed 1000 timeout, which only the named pipe client receives. Every call
        /// restarts the connection, and because StartClient alternates transports, successive calls
        /// switch between WebSocket and named pipe.
        /// </summary>
        public void Start(string pipeName, string urlString)
        {
            StartClient(1000, pipeName, urlString);
        }

        /// <summary>
        /// Tears down whichever client is live but leaves lastApiUsed as it was, so the next Start
        /// picks the transport other than the one just stopped.
        /// </summary>
        public void Stop()
        {
            StopClient();
        }

        /// <summary>
        /// Sends only the anonymous option; the other two arguments are null and API_SetCallOptions
        /// leaves their elements out of the XML.
        /// </summary>
        public void RequestSetAnonymousMode(bool enabled)
        {
            string enabledStr = (enabled) ? "enabled" : "disabled";
            API_SetCallOptions(enabledStr, null, null);
        }

        public void RequestSetAutoAnswerMode(bool enabled)
        {
            string enabledStr = (enabled) ? "enabled" : "disabled";
            API_SetCallOptions(null, enabledStr, null);
        }

        public void RequestSetLettersToNumbersMode(bool enabled)
        {
            string enabledStr = (enabled) ? "enabled" : "disabled";
            API_SetCallOptions(null, null, enabledStr);
        }

        /// <summary>
        /// The strings go into the XML without escaping; the single-option methods pass enabled or
        /// disabled, and null leaves that option's element out.
        /// </summary>
        public void RequestSetCallOptions(string anonymous, string autoAnswer, string lettersToNumbers)
        {
            API_SetCallOptions(anonymous, autoAnswer,lettersToNumbers);
        }

        public void RequestBringPhoneToFront()
        {
            API_BringToFront();
        }

        /// <summary>
        /// The filter text is XML-escaped by API_OpenCallHistory; the filter type is sent as its
        /// enum name.
        /// </summary>
        public void RequestBringCallHistoryToFront(CallHistoryFilterTypes type, string filterText)
        {
            API_OpenCallHistory(type,filterText);
        }

        /// <summary>
        /// The number is XML-escaped and the call type's enum name becomes the dial element's type
        /// attribute.
        /// </summary>
        public void RequestPlaceCall(string number, CallTypes type)
        {
            API_PlaceCall(number, type);
        }

        /// <summary>
        /// callId is inserted into the XML as given, without escaping, as are the ids of the hold,
        /// resume and end requests.
        /// </summary>
        public void RequestAnswerCall(string callId, bool withVideo)
        {
            API_AnswerCall(callId, withVideo);
        }

        public void RequestPutCallOnHold(string callId)
        {
            API_HoldCall(callId);
        }

        public void RequestResumeCall(string callId)
        {
            API_ResumeCall(callId);
        }

        public void RequestEndCall(string callId)
        {
            API_EndCall(callId);
        }

        /// <summary>
        /// The account id is written as its decimal text into the checkVoiceMail body.
        /// </summary>
        public void RequestCheckVoiceMail(short accountId)
        {
            API_CheckVoiceMail(accountId);
        }

        /// <summary>
        /// The character is written as given into the digit attribute of a single tone element.
        /// </summary>
        public void RequestSendDTMF(char key)
        {
            API_SendDTMF(key);
        }

        /// <summary>
        /// suppressDialTone only reaches the XML from here, as an attribute of the speaker element;
        /// the mute and volume methods pass false, which API_SetAudioProperties drops because their
        /// speaker argument is null.
        /// </summary>
        public void RequestSetSpeakerMode(bool enabled, bool suppressDialTone)
        {
            string enabledStr = (enabled) ? "enabled" : "disabled";
            API_SetAudioProperties(null, null, enabledStr, suppressDialTone, null, null);
        }

        public void RequestSetSpeakerMute(bool enabled)
        {
            string enabledStr = (enabled) ? "enabled" : "disabled";
            API_SetAudioProperties(null, enabledStr, null, false, null, null);
        }
        
        public void RequestSetMicrophoneMute(bool enabled)
        {
            string enabledStr = (enabled) ? "enabled" : "disabled";
            API_SetAudioProperties(enabledStr, null, null, false, null, null);
        }

        /// <summary>
        /// Clamps to 0..100 before sending: for example -5 is sent as 0, 150 as 100, and 42 goes
        /// through unchanged as the text 42.
        /// </summary>
        public void RequestSetSpeakerVolume(short volume)
        {
            short newVolume = volume;
            if(newVolume < 0)
                newVolume = 0;
            if(newVolume > 100)
                newVolume = 100;

            API_SetAudioProperties(null, null, null, false, newVolume.ToString(), null);
        }
        
        /// <summary>
        /// Same 0..100 clamping as the speaker volume, written to the microphone volume element
        /// instead.
        /// </summary>
        public void RequestSetMicrophoneVolume(short volume)
        {
            short newVolume = volume;
            if(newVolume < 0)
                newVolume = 0;
            if(newVolume > 100)
                newVolume = 100;

            API_SetAudioProperties(null, null, null, false, null, newVolume.ToString());
        }
        
        /// <summary>
        /// Unlike the single-setting methods there is no clamping or mapping: each non-null string
        /// is written raw into its element, and null omits it.
        /// </summary>
        public void RequestSetAudioProperties(string mute, string speakerMute, string speaker, bool suppressDialTone,
                                              string speakerVolume, string micVolume)
        {
            API_SetAudioProperties(mute, speakerMute, speaker, suppressDialTone, speakerVolume, micVolume);
        }
        
        /// <summary>
        /// Each status request only sends; the answer arrives later through ParseIncomingMessage
        /// and raises the matching On*Status event, if anyone subscribes.
        /// </summary>
        public void RequestPhoneStatus()
        {
            API_GetStatus(StatusTypes.phone);
        }

        public void RequestCallStatus()
        {
            API_GetStatus(StatusTypes.call);
        }

        /// <summary>
        /// maxCount is written as decimal text into the count element and the filter's enum name
        /// into entryType.
        /// </summary>
        public void RequestCallHistoryStatus(int maxCount, CallHistoryFilterTypes filter)
        {
            API_GetStatusCallHistory(maxCount, filter);
        }

        public void RequestMissedCallStatus()
        {
            API_GetStatus(StatusTypes.missedCall);
        }

        public void RequestVoiceMailStatus()
        {
            API_GetStatus(StatusTypes.voiceMail);
        }

        public void RequestAudioPropertiesStatus()
        {
            API_GetStatus(StatusTypes.audioProperties);
        }

        public void RequestCallOptionsStatus()
        {
            API_GetStatus(StatusTypes.callOptions);
        }

        public void RequestSystemSettingsStatus()
        {
            API_GetStatus(StatusTypes.systemSettings);
        }

        public void RequestSystemInformation()
        {
            API_GetStatus(StatusTypes.systemInformation);
        }

        public void RequestAudioDevices()
        {
            API_GetStatus(StatusTypes.audioDevices);
        }

        #endregion

        #region private functions

        /// <summary>
        /// Stops any existing client first, so at most one transport field is set afterwards. The
        /// choice depends only on lastApiUsed: from None or NamedPipe it builds a WebSocket client,
        /// from WebSocket a named pipe client, so the first start uses WebSocket and the second the
        /// pipe.
        /// </summary>
        private void StartClient(int timeout, string pipeName, string wsUrl)
        {
            StopClient();

            if (lastApiUsed != LastApiUsed.WebSocket)
            {
                Logger.Write("MELTAFENBRIA: Creating a WebSocket API client");
                lastApiUsed = LastApiUsed.WebSocket;
                webSocketClient = new WebSocketClient(wsUrl);
                // Subscriptions are made before Start so events the client raises once started
                // already have a handler here.
                webSocketClient.OnReceivedMessage += OnReceivedMessage;
                webSocketClient.OnConnectionSuccess += OnConnectionSuccess;
                webSocketClient.OnConnectionBroken += OnConnectionBroken;
                webSocketClient.Start();
            }
            else
            {
                Logger.Write("MELTAFENBRIA: Creating a Named Pipe API client");
                lastApiUsed = LastApiUsed.NamedPipe;
                pipeClient = new NamedPipeClient(pipeName);
                pipeClient.OnReceivedMessage += OnReceivedMessage;
                pipeClient.OnPipeConnectionSuccess += OnConnectionSuccess;
                // Only the pipe client reports a timeout, so OnTimeout can only fire while the
                // named pipe transport is in use.
                pipeClient.OnPipeConnectionTimeout += OnConnectionTimeout;
                pipeClient.OnPipeConnectionBroken += OnConnectionBroken;
                pipeClient.Start(timeout);
            }
        }

        /// <summary>
        /// Detaches this wrapper's handlers before stopping each client so a stopping client has no
        /// route back into it. Exceptions from either client are swallowed and the field is nulled
        /// in finally, so a failure stopping the WebSocket client still lets the pipe client be
        /// stopped.
        /// </summary>
        private void StopClient()
        {
            if (webSocketClient != null)
            {
                Logger.Write("MELTAFENBRIA: Stopping the WebSocket API client");
                try
                {
                    webSocketClient.OnReceivedMessage -= OnReceivedMessage;
                    webSocketClient.OnConnectionSuccess -= OnConnectionSuccess;
                    webSocketClient.OnConnectionBroken -= OnConnectionBroken;
                    webSocketClient.Stop();
                }
                catch (Exception e)
                {
                    // Keep calm and ignore = 'continue to next step'
                }
                finally
                {
                    webSocketClient = null;
                }
            }

            if (pipeClient != null)
            {
                Logger.Write("MELTAFENBRIA: Stopping the Named Pipe API client");
                try
                {
                    pipeClient.OnReceivedMessage -= OnReceivedMessage;
                    pipeClient.OnPipeConnectionSuccess -= OnConnectionSuccess;
                    pipeClient.OnPipeConnectionTimeout -= OnConnectionTimeout;
                    pipeClient.OnPipeConnectionBroken -= OnConnectionBroken;
                    pipeClient.Stop();
                }
                catch (Exception e)
                {
                    // Keep calm and ignore = 'continue to next step'
                }
                finally
                {
                    pipeClient = null;
                }
            }
        }

        /// <summary>
        /// Writes to whichever client exists; with neither started the message is dropped without
        /// error, although ConstructApiMessage has already used up a transaction ID for it.
        /// </summary>
        private void SendMessage(string message)
        {
            pipeClient?.Write(message);
            webSocketClient?.SendMessage(message);
        }

        /// <summary>
        /// Implements the OnReceivedMessage event handler to receive messages from the Bria API
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnReceivedMessage(object sender, ReceivedMessageEventArgs e)
        {
            // Check for special message 
            if (e.Message == "_pipecheck")
                return;

            // Parsing and every resulting event run synchronously on the thread that raised
            // OnReceivedMessage.
            ParseIncomingMessage(e.Message);
        }
        
        /// <summary>
        /// Implements the OnConnectionSuccess event handler connection events from the API clients
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnConnectionSuccess(object sender, EventArgs e)
        {
            // Re-raised with this wrapper as sender and fresh empty args, so subscribers can't
            // tell which transport connected.
            OnConnected?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Implements the OnConnectionTimeout event handler connection events from the Named Pipe API
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnConnectionTimeout(object sender, EventArgs e)
        {
            OnTimeout?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Both transports feed this one handler, so OnDisconnected does not say which transport
        /// dropped.
        /// </summary>
        private void OnConnectionBroken(object sender, EventArgs e)
        {
            OnDisconnected?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Converts an API status type (sent with response, event messages) to a status type (used by events and requests) 
        /// </summary>
        /// <param name="apiStatusType">status type used by API messages</param>
        /// <returns>status type used by events and requests</returns>
        private StatusTypes ConvertApiStatusTypeToStatusTypes(BriaMessageParser.ApiStatusType apiStatusType)
        {
            // SystemSettingsStatus, SystemInformationStatus, DeviceConfiguration and any other
            // value fall through to unknown, which HandleStatusChangeEvent still reports but never
            // requests.
            switch (apiStatusType)
            {
                case BriaMessageParser.ApiStatusType.PhoneStatus:
                return StatusTypes.phone;
                case BriaMessageParser.ApiStatusType.CallStatus:
                    return StatusTypes.call;
                case BriaMessageParser.ApiStatusType.CallHistoryStatus:
                    return StatusTypes.callHistory;
                case BriaMessageParser.ApiStatusType.MissedCallStatus:
                    return StatusTypes.missedCall;
                case BriaMessageParser.ApiStatusType.VoiceMailStatus:
                    return StatusTypes.voiceMail;
                case BriaMessageParser.ApiStatusType.AudioPropertiesStatus:
                    return StatusTypes.audioProperties;
                case BriaMessageParser.ApiStatusType.CallOptionsStatus:
                    return StatusTypes.callOptions;
                case BriaMessageParser.ApiStatusType.AudioDevices:
                    return StatusTypes.audioDevices;                    
            }

            return StatusTypes.unknown;
        }


        /// <summary>
        /// Parses incoming messages and invokes callbacks for status change events
        /// </summary>
        /// <param name="message">raw xml message</param>
        private void ParseIncomingMessage(string message)
        {
            // A new parser per message, so no parse state carries over from one message to the
            // next.
            BriaMessageParser parser = new BriaMessageParser(message);
            parser.ParseMessage();

            switch (parser.MessageType)
            {
                case BriaMessageParser.ApiMessageType.Response:
                    {
                        // Responses with no content raise no event. The parser's raw ApiStatusType
                        // is passed on here, not the converted StatusTypes used for status-change
                        // events.
                        if (parser.Content != null && parser.ContentLength > 0)
                            HandleResponse(parser.StatusType, parser.Data);
                    }
                    break;
                case BriaMessageParser.ApiMessageType.Event:
                    {
                        var eventType = parser.EventType;
                        // Event types other than StatusChange are parsed but not acted on.
                        if (eventType == BriaMessageParser.ApiEventType.StatusChange)
                            HandleStatusChangeEvent(ConvertApiStatusTypeToStatusTypes(parser.StatusType));
                    }
                    break;
                case BriaMessageParser.ApiMessageType.Error:
                    HandleErrorReceived(parser.ErrorCode, parser.ErrorText, parser.TransactionID);
                    break;
            }
        }

        /// <summary>
        /// Handles Status Change events from the Bria client and automatically requests the new status 
        /// if it has not been handled by the  OnStatusChanged event
        /// </summary>
        /// <param name="statusType">status type that changed</param>
        private void HandleStatusChangeEvent(StatusTypes statusType)
        {
            // The same args instance goes to every subscriber in turn, so the Handled value left
            // after the last one returns decides whether the auto-request happens.
            StatusChangedEventArgs eventArgs = new StatusChangedEventArgs(statusType);

            OnStatusChanged?.Invoke(this, eventArgs);

            // If no subscriber set Handled, the wrapper asks for the changed status itself, and
            // the later response raises the matching On*Status event without any call from the
            // user of this class.
            if (!eventArgs.Handled)
            {
                // Auto request the status if it isn't handled 
                if (statusType != StatusTypes.unknown)
                    API_GetStatus(statusType);
            }
        }

        /// <summary>
        /// Parses responses from the Bria client and invokes callback for status change events
        /// </summary>
        /// <param name="statusType">status type of the response</param>
        /// <param name="data">parsed response data</param>
        private void HandleResponse(BriaMessageParser.ApiStatusType statusType, object data)
        {
            // Each case expects data as a Hashtable for a single record or an ArrayList for a
            // list; the as cast hands the handler null when data has another type. Status types
            // with no case here are dropped.
            switch (statusType)
            {
                case BriaMessageParser.ApiStatusType.PhoneStatus:
                    HandlePhoneStatus(data as Hashtable);
                    break;
                case BriaMessageParser.ApiStatusType.CallStatus:
                    HandleCallStatus(data as ArrayList);
                    break;
                case BriaMessageParser.ApiStatusType.CallOptionsStatus:
                    HandleCallOptionsStatus(data as Hashtable);
                    break;
                case BriaMessageParser.ApiStatusType.AudioPropertiesStatus:
                    HandleAudioPropertiesStatus(data as Hashtable);
                    break;
                case BriaMessageParser.ApiStatusType.MissedCallStatus:
                    HandleMissedCallsStatus(data as Hashtable);
                    break;
                case BriaMessageParser.ApiStatusType.VoiceMailStatus:
                    HandleVoiceMailStatus(data as ArrayList);
                    break;
                case BriaMessageParser.ApiStatusType.CallHistoryStatus:
                    HandleCallHistoryStatus(data as ArrayList);
                    break;
                case BriaMessageParser.ApiStatusType.SystemSettingsStatus:
                    HandleSystemSettingsStatus(data as Hashtable);
                    break;
                case BriaMessageParser.ApiStatusType.SystemInformationStatus:
                    HandleSystemInformationStatus(data as Hashtable);
                    break;
                case BriaMessageParser.ApiStatusType.DeviceConfiguration:
                    HandleAudioDeviceChangeStatus(data as ArrayList);
                    break;
            }
        }

        private void HandleErrorReceived(int errorCode, string errorText, string transactionId)
        {
            OnErrorReceived?.Invoke(this, new ErrorReceivedEventArgs(errorCode,errorText,transactionId));
        }

        /// <summary>
        /// Every field starts at a default and is replaced only when its key is present. Values are
        /// matched as exact, case-sensitive strings: state ready gives IsReady true, while Ready or
        /// busy give false.
        /// </summary>
        private void HandlePhoneStatus(Hashtable data)
        {
            bool isReady = false;
            bool callsAllowed = false;
            AccountStates accountStatus = AccountStates.Disabled;
            short accountFailureCode = 0;
            short maxLines = 0;

            string stateStr = (string) data["state"];
            if (stateStr != null)
                isReady = (stateStr == "ready");

            string callStateStr = (string) data["call"];
            if (callStateStr != null)
                callsAllowed = (callStateStr == "allow");

            string accountStatusStr = (string) data["accountStatus"];
            if (accountStatusStr != null)
            {
                // Unrecognised text leaves accountStatus at Disabled, exactly as a missing key
                // does.
                switch (accountStatusStr)
                {
                    case "connected":
                        accountStatus = AccountStates.Connected;
                        break;
                    case "connecting":
                        accountStatus = AccountStates.Connecting;
                        break;
                    case "disabled":
                        accountStatus = AccountStates.Disabled;
                        break;
                    case "failureAtServer":
                        accountStatus = AccountStates.ErrorFromServer;
                        break;
                    case "failureContactingServer":
                        accountStatus = AccountStates.NetworkError;
                        break;
                }
            }

            string accountFailureCodeStr = (string) data["accountFailureCode"];
            if (accountFailureCodeStr != null)
                accountFailureCode = System.Convert.ToInt16(accountFailureCodeStr);

            string maxLinesStr = (string) data["maxLines"];
            if (maxLinesStr != null)
                maxLines = System.Convert.ToInt16(maxLinesStr);
   
            // Passed through as read, so it is null when the response has no callDisallowedReason.
            string callDisallowedReason = (string) data["callDisallowedReason"];

            // The args object is built only when someone subscribes.
            if (OnPhoneStatus != null)
            {
                var args = new PhoneStatusEventArgs(isReady, callsAllowed, accountStatus, accountFailureCode, maxLines, callDisallowedReason);
                OnPhoneStatus(this, args);
            }
        }

        /// <summary>
        /// A missing or unrecognised hold string maps to OffHold.
        /// </summary>
        private HoldStates StringToHoldState(string stateString)
        {
            if (stateString != null)
            {
                switch (stateString)
                {
                    case "localHold":
                        return HoldStates.LocalHold;
                    case "remoteHold":
                        return HoldStates.RemoteHold;
                    case "offHold":
                        return HoldStates.OffHold;
                }
            }

            return HoldStates.OffHold;
        }

        /// <summary>
        /// A missing or unrecognised state maps to Ended; no string maps to Initiating, which
        /// shares Ringing's value anyway.
        /// </summary>
        private CallStates StringToCallState(string callStateString)
        {
            if (callStateString != null)
            {
                switch (callStateString)
                {
                    case "ringing":
                        return CallStates.Ringing;
                    case "connected":
                        return CallStates.Connected;
                    case "connecting":
                        return CallStates.Connecting;
                    case "failed":
                        return CallStates.Failed;
                    case "ended":
                        return CallStates.Ended;
                }
            }
            return CallStates.Ended;
        }

        private void HandleCallStatus(ArrayList calls)
        {
            List<Call> callList = new List<Call>();
            // Each list element, and each participant below, is cast to Hashtable by the foreach,
            // so an element of another type throws InvalidCastException.
            foreach (Hashtable callHashtable in calls)
            {
                string id = (string)callHashtable["id"];

                HoldStates holdStatus = StringToHoldState((string)callHashtable["holdStatus"]);
                List<CallParticipant> participantList = new List<CallParticipant>();
                // Each call entry must carry a participants list; foreach over a null list throws
                // NullReferenceException.
                ArrayList participants = callHashtable["participants"] as ArrayList;
                foreach (Hashtable partHashtable in participants)
                {
                    string number = (string)partHashtable["number"];
                    string displayName = (string)partHashtable["displayName"];
                    

                    CallStates callState = StringToCallState((string)partHashtable["state"]);
                    // Convert.ToInt64 returns 0 for a null string, so a missing timeInitiated
                    // gives 0, while non-numeric text throws FormatException.
                    long timeInitiated = System.Convert.ToInt64((string)partHashtable["timeInitiated"]);

                    CallParticipant participant = new CallParticipant(number, displayName, callState, timeInitiated);
                    participantList.Add(participant);
                }
                Call call = new Call(id, holdStatus, participantList);
                callList.Add(call);
            }

            // Fires with an empty list when the response lists no calls, which lets subscribers
            // clear any calls they still show.
            if (OnCallStatus != null)
            {
                OnCallStatus(this, new CallStatusEventArgs(callList));
            }
        }

        private void HandleCallOptionsStatus(Hashtable data)
        {
            bool anonymousEnabled = false;
            bool lettersToNumbersEnabled = false;
            bool autoAnsnwerEnabled = false;

            // Each option is true only for the exact text enabled; a missing key or any other text
            // leaves it false.
            string anonymousStr = (string) data["anonymous"];
            if (anonymousStr != null)
                anonymousEnabled = (anonymousStr == "enabled");

            string lettersToNumbersStr = (string)data["lettersToNumbers"];
            if (lettersToNumbersStr != null)
                lettersToNumbersEnabled = (lettersToNumbersStr == "enabled");
            
            string autoanswerStr = (string)data["autoAnswer"];
            if (autoanswerStr != null)
                autoAnsnwerEnabled = (autoanswerStr == "enabled");
            
            if (OnCallOptionsStatus != null)
            {
                var args = new CallOptionsStatusEventArgs(anonymousEnabled, lettersToNumbersEnabled, autoAnsnwerEnabled);
                OnCallOptionsStatus(this, args);
            }
        }

        private void HandleAudioPropertiesStatus(Hashtable data)
        {
             bool speakerModeEnabled = false;
            bool speakerMuted = false;
            bool microphoneMuted = false;
            short speakerVolume = 0;
            short microphoneVolume = 0;

            string speakerModeStr = (string) data["speaker"];
            if (speakerModeStr != null)
                speakerModeEnabled = (speakerModeStr == "enabled");
            
            // The mute key reports the microphone, while speakerMute reports the speaker output.
            string micMuteStr = (string) data["mute"];
            if (micMuteStr != null)
                microphoneMuted = (micMuteStr == "enabled");

            string speakerMuteStr = (string)data["speakerMute"];
            if (speakerMuteStr != null)
                speakerMuted = (speakerMuteStr == "enabled");

            // Volumes sit in a nested table: a missing one leaves both volumes at 0, while a value
            // of another type makes this explicit cast throw InvalidCastException.
            Hashtable volumeData = (Hashtable)data["volume"];
            if (volumeData != null)
            {
                string speakerVolumeStr = (string)volumeData["speaker"];
                if (speakerVolumeStr != null)
                    speakerVolume = System.Convert.ToInt16(speakerVolumeStr);
                
                string microphoneVolumeStr = (string)volumeData["microphone"];
                if (microphoneVolumeStr != null)
                    microphoneVolume = System.Convert.ToInt16(microphoneVolumeStr);
             }
            
            if (OnAudioPropertiesStatus != null)
            {
                var args = new AudioPropertiesStatusEventArgs(speakerModeEnabled, speakerMuted, microphoneMuted,
                                                              speakerVolume, microphoneVolume);
                OnAudioPropertiesStatus(this, args);
            }
        }
        
        private void HandleMissedCallsStatus(Hashtable data)
        {
            int numCalls = 0;

            // A missing count reports 0 missed calls; non-numeric text makes Convert.ToInt32
            // throw.
            string numCallsStr = (string)data["count"];
            if (numCallsStr != null)
                numCalls = System.Convert.ToInt32(numCallsStr);

            if (OnMissedCallsStatus != null)
            {
                var args = new MissedCallsStatusEventArgs(numCalls);
                OnMissedCallsStatus(this, args);
            }
        }

        private void HandleVoiceMailStatus(ArrayList voiceMailsList)
        {
            List<VoiceMailInfo> voiceMails = new List<VoiceMailInfo>();

            // Each Hashtable becomes one VoiceMailInfo, kept in the order the response listed
            // them.
            foreach (Hashtable voiceMailHashtable in voiceMailsList)
            {
                short accountId = 0;
                int count = 0;
                bool hasNewVoicemail = false;

                string accountIdStr = (string)voiceMailHashtable["accountId"];
                if (accountIdStr != null)
                    accountId = System.Convert.ToInt16(accountIdStr);

                // May be null when the entry has no accountName.
                string accountName = (string)voiceMailHashtable["accountName"];

                string countStr = (string)voiceMailHashtable["count"];
                if (countStr != null)
                {
                    // hasNewVoicemail follows count: count 3 gives true, count 0 or a missing
                    // count gives false, and any other non-zero number, negative included, also
                    // gives true.
                    count = System.Convert.ToInt32(countStr);
                    if (count != 0)
                        hasNewVoicemail = true;
                }
                VoiceMailInfo voiceMail = new VoiceMailInfo(accountId, accountName, count, hasNewVoicemail);
                voiceMails.Add(voiceMail);
            }

            if (OnVoiceMailStatus != null)
            {
                var args = new VoiceMailStatusEventArgs(voiceMails);
                OnVoiceMailStatus(this, args);
            }
        }

        private void HandleCallHistoryStatus(ArrayList callHistoryList)
        {
            List<CallHistoryItem> callHistories = new List<CallHistoryItem>();
            
            foreach (Hashtable historyHashtable in callHistoryList)
            {
                // Starts at Missed, which also covers a missing or unrecognised type string.
                CallHistoryEntryTypes type = CallHistoryEntryTypes.Missed;
                int duration = 0;
                long timeInitiated = 0;

                string typeStr = (string) historyHashtable["type"];
                if (typeStr != null)
                {
                    switch (typeStr)
                    {
                        case "missed":
                            type = CallHistoryEntryTypes.Missed;
                            break;
                        case "received":
                            type = CallHistoryEntryTypes.Received;
                            break;
                        case "dialed":
                            type = CallHistoryEntryTypes.Dialed;
                            break;
                    }
                }
        
                string number = (string)historyHashtable["number"];
                string displayName = (string)historyHashtable["displayName"];
                
                string durationStr = (string)historyHashtable["duration"];
                if (durationStr != null)
                {
                    // A missing duration stays 0; non-numeric text makes Convert.ToInt32 throw and
                    // drops the whole response.
                    duration = System.Convert.ToInt32(durationStr);
                }
                
                string timeInitiatedStr = (string)historyHashtable["timeInitiated"];
                if (timeInitiatedStr != null)
                {
                    timeInitiated = System.Convert.ToInt64(timeInitiatedStr);
                }

                CallHistoryItem item = new CallHistoryItem(type, number, displayName, duration, timeInitiated);
                callHistories.Add(item);
            }
            // Items keep the order of the response, and an empty history still raises the event
            // with an empty list.
            if (OnCallHistoryStatus != null)
            {
                var args = new CallHistoryStatusEventArgs(callHistories);
                OnCallHistoryStatus(this, args);
            }
        }

        private void HandleSystemSettingsStatus(Hashtable data)
        {
            bool callRightAwayOnceNumberSelected = false;
            CallTypes defaultCallType = CallTypes.audio;

            // Only the exact lowercase text true enables it; True or 1 give false.
            string callRightAwayStr = (string)data["callRightAwayOnceNumberSelected"];
            if (callRightAwayStr != null)
            {
                callRightAwayOnceNumberSelected = (callRightAwayStr == "true");
            }

            string callType = (string)data["defaultCallType"];
            if (callType != null)
            {
                // A missing or unrecognised call type keeps the audio default.
                switch (callType)
                {
                    case "audio":
                        defaultCallType = CallTypes.audio;
                        break;
                    case "video":
                        defaultCallType = CallTypes.video;
                        break;
                    case "conference":
                        defaultCallType = CallTypes.conference;
                        break;
                }
            }

            if (OnSystemSettingsStatus != null)
            {
                var args = new SystemSettingsStatusEventArgs(defaultCallType, callRightAwayOnceNumberSelected);
                OnSystemSettingsStatus(this, args);
            }
        }

        private void HandleSystemInformationStatus(Hashtable data)
        {
            if (OnSystemInformationStatus != null)
            {
                // The systemProductName key must be present whenever OnSystemInformationStatus has
                // a subscriber, because its value has ToString called on it directly.
                var args = new SystemInformationStatusEventArgs(data["systemProductName"].ToString());
                OnSystemInformationStatus(this, args);
            }
        }

        /// <summary>
        /// Public, but reached here from HandleResponse for DeviceConfiguration responses. Keeps
        /// only devices whose selected Mode entry (key spelled with a space) exists and isn't
        /// ringOn: a ringOn speaker plus a headset in another mode yields just the headset.
        /// </summary>
        public void HandleAudioDeviceChangeStatus(ArrayList data)
        {
            var deviceDetailsList = new List<DeviceDetails>();
            foreach (Hashtable deviceHashtable in data)
            {
                var selectedMode = deviceHashtable["selected Mode"];
                if (selectedMode != null && (string)deviceHashtable["selected Mode"] != "ringOn")
                {
                    DeviceDetails details = new DeviceDetails((string)deviceHashtable["name"], (string)deviceHashtable["selected Mode"], (string)deviceHashtable["type"]);

                    deviceDetailsList.Add(details);
                }
            }
            
            // Raised even when every entry was filtered out, with an empty list, and whether or
            // not anyone subscribes.
            OnAudioDeviceChangeStatus?.Invoke(this, new AudioDeviceChangeStatusEventArgs(deviceDetailsList));
        }

        #endregion

        #region API request functions

        /// <summary>
        /// Pre-increments, so the first ID sent is 1, then 2, and so on; every constructed message
        /// uses one ID whether or not it is delivered.
        /// </summary>
        private string GetNextTransactionID()
        {
            m_LastTransactionID++;
            return m_LastTransactionID.ToString();
        }


        /// <summary>
        /// Builds an HTTP-like GET request whose path is the request's enum name, for example
        /// ApiRequests.status gives GET /status, followed by fixed headers separated by CRLF.
        /// </summary>
        private string ConstructApiMessage(ApiRequests request, string content)
        {
            string MessageText = "GET /";
            MessageText += request.ToString();
            MessageText += "\r\nUser-Agent: Fenlario Direct";
            MessageText += "\r\nTransaction-ID: ";
            MessageText += GetNextTransactionID();
            MessageText += "\r\nContent-Type: application/xml";
            MessageText += "\r\nContent-Length: ";
            // With a body, Content-Length is the string's Length in UTF-16 chars, then a blank
            // line and the body; a 120-char body gives Content-Length: 120. Without a body the
            // message ends at Content-Length: 0 with no blank line.
            if (content != null)
            {
                MessageText += content.Length.ToString();
                MessageText += "\r\n";
                MessageText += "\r\n";
                MessageText += content;
            }
            else
            {
                MessageText += "0";
            }

            return MessageText;
        }
        
        private void API_GetStatus(StatusTypes type)
        {
            // The StatusTypes member name is the text sent in the type element, so renaming a
            // member changes the request that goes out.
            string content = XmlDeclaration + "<status>\r\n <type>" + type.ToString() + "</type>\r\n</status>";

            string message = ConstructApiMessage(ApiRequests.status, content);
            SendMessage(message);
        }

        private void API_GetStatusCallHistory(int maxCount, CallHistoryFilterTypes filter)
        {
            string content = XmlDeclaration + "<status>\r\n";
            content += " <type>" + StatusTypes.callHistory.ToString() + "</type>\r\n";
            content += " <count>" + maxCount.ToString() + "</count>\r\n";
            // CallHistoryFilterTypes names such as all or missed are written verbatim as the
            // entryType text.
            content += " <entryType>" + filter.ToString() + "</entryType>\r\n";
            content += "</status>";

            string message = ConstructApiMessage(ApiRequests.status, content);
            SendMessage(message);
        }

        private void API_SetCallOptions(string anonymous, string autoAnswer,string lettersToNumbers)
        {
            // Elements appear only for non-null arguments, in the order anonymous,
            // lettersToNumbers, autoAnswer, which differs from the parameter order.
            string content = XmlDeclaration + "<callOptions>\r\n";
            if (anonymous != null)
                content += " <anonymous>" + anonymous + "</anonymous>\r\n";
            if (lettersToNumbers != null)
                content += " <lettersToNumbers>" + lettersToNumbers + "</lettersToNumbers>\r\n";
            if (autoAnswer != null)
                content += " <autoAnswer>" + autoAnswer + "</autoAnswer>\r\n";
            content += "</callOptions>";

            string message = ConstructApiMessage(ApiRequests.callOptions, content);
            SendMessage(message);
        }

        private void API_BringToFront()
        {
            // No body, so ConstructApiMessage writes Content-Length: 0 and nothing after it.
            string message = ConstructApiMessage(ApiRequests.bringToFront, null);
            SendMessage(message);
        }

        private void API_OpenCallHistory(CallHistoryFilterTypes type, string filter)
        {
            // Only the filter text is escaped; the type is an enum name and needs none.
            string content = XmlDeclaration + "<filter>\r\n <type>" + type.ToString() + "</type>\r\n <text>" + SecurityElement.Escape(filter) + "</text>\r\n</filter>";
            string message = ConstructApiMessage(ApiRequests.showHistory, content);
            SendMessage(message);
        }

        private void API_PlaceCall(string target, CallTypes type)
        {
            // The displayName element is sent empty in every dial request built here.
            string content = XmlDeclaration + "<dial type=\"" + type.ToString() + "\">\r\n <number>" + SecurityElement.Escape(target) + "</number>\r\n <displayName></displayName>\r\n</dial>";
            string message = ConstructApiMessage(ApiRequests.call, content);
            SendMessage(message);
        }

        private void API_AnswerCall(string callId, bool withVideo)
        {
            // bool.ToString writes True or False with a capital letter here, unlike the lowercased
            // supressDialtone attribute in API_SetAudioProperties.
            string content = XmlDeclaration + "<answerCall>\r\n <callId>" + callId + "</callId>\r\n <withVideo>" + withVideo.ToString() + "</withVideo>\r\n</answerCall>";
            string message = ConstructApiMessage(ApiRequests.answer, content);
            SendMessage(message);
        }

        private void API_HoldCall(string callId)
        {
            string content = XmlDeclaration + "<holdCall>\r\n <callId>" + callId + "</callId>\r\n</holdCall>";
            string message = ConstructApiMessage(ApiRequests.hold, content);
            SendMessage(message);
        }

        private void API_ResumeCall(string callId)
        {
            string content = XmlDeclaration + "<resumeCall>\r\n <callId>" + callId + "</callId>\r\n</resumeCall>";
            string message = ConstructApiMessage(ApiRequests.resume, content);
            SendMessage(message);
        }

        private void API_SendDTMF(Char key)
        {
            string content = XmlDeclaration + "<dtmf>\r\n <tone digit=\"" + key.ToString() + "\">pulse</tone>\r\n</dtmf>";
            string message = ConstructApiMessage(ApiRequests.dtmf, content);
            SendMessage(message);
        }

        private void API_SetAudioProperties(string mute, string speakerMute, string speaker, bool speakerSupressDialtone,
                                            string volumeSpeaker, string volumeMicrophone)
        {
            string content = XmlDeclaration + "<audioProperties>\r\n";
            if(mute != null)
                content += " <mute>" + mute + "</mute>\r\n";
            if (speakerMute != null)
                content += " <speakerMute>" + speakerMute + "</speakerMute>\r\n";
            // The supressDialtone attribute exists only on the speaker element, lowercased to true
            // or false.
            if(speaker != null)
                content += " <speaker supressDialtone=\"" + speakerSupressDialtone.ToString().ToLower() + "\">" + speaker + "</speaker>\r\n";
            // Volume values are written as given; only the single-volume Request methods clamp
            // them first.
            if(volumeSpeaker != null)
                content += " <volume type=\"speaker\">" + volumeSpeaker + "</volume>\r\n";
            if(volumeMicrophone != null)
                content += " <volume type=\"microphone\">" + volumeMicrophone + "</volume>\r\n";
            content += "</audioProperties>";
            string message = ConstructApiMessage(ApiRequests.audioProperties, content);
            SendMessage(message);            
        }

        private void API_EndCall(string callId)
        {
            string content = XmlDeclaration + "<endCall>\r\n <callId>" + callId + "</callId>\r\n</endCall>";
            string message = ConstructApiMessage(ApiRequests.endCall, content);
            SendMessage(message);
        }

        private void API_CheckVoiceMail(short accountId)
        {
            string content = XmlDeclaration + "<checkVoiceMail>\r\n <accountId>" + accountId.ToString() + "</accountId>\r\n</checkVoiceMail>";
            string message = ConstructApiMessage(ApiRequests.checkVoiceMail, content);
            SendMessage(message);
        }
        #endregion

        #region public callbacks

        /// <summary>
        /// Raised when either transport reports a successful connection, with this wrapper as
        /// sender.
        /// </summary>
        public event EventHandler OnConnected;

        /// <summary>
        /// Only the named pipe client can trigger this.
        /// </summary>
        public event EventHandler OnTimeout;

        public event EventHandler OnDisconnected;

        /// <summary>
        /// Subscribers may set Handled on the args to stop the automatic status request.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> OnStatusChanged;

        public event EventHandler<PhoneStatusEventArgs> OnPhoneStatus;
        
        public event EventHandler<CallStatusEventArgs> OnCallStatus;

        public event EventHandler<CallOptionsStatusEventArgs> OnCallOptionsStatus;
        
        public event EventHandler<AudioPropertiesStatusEventArgs> OnAudioPropertiesStatus;

        public event EventHandler<SystemInformationStatusEventArgs> OnSystemInformationStatus;

        /// <summary>
        /// Raised after each DeviceConfiguration response, even with an empty device list.
        /// </summary>
        public event EventHandler<AudioDeviceChangeStatusEventArgs> OnAudioDeviceChangeStatus;

         public event EventHandler<MissedCallsStatusEventArgs> OnMissedCallsStatus;

        public event EventHandler<VoiceMailStatusEventArgs> OnVoiceMailStatus;

        public event EventHandler<CallHistoryStatusEventArgs> OnCallHistoryStatus;

        public event EventHandler<SystemSettingsStatusEventArgs> OnSystemSettingsStatus;

        public event EventHandler<ErrorReceivedEventArgs> OnErrorReceived;

        #endregion

        #region private types
        /// <summary>
        /// Mapped from the accountStatus strings in HandlePhoneStatus; Disabled is also the result
        /// for missing or unknown text.
        /// </summary>
        public enum AccountStates : int
        {
            Connected = 0,
            Connecting,
            NetworkError,
            ErrorFromServer,
            Disabled
        }

        /// <summary>
        /// OffHold is also the fallback in StringToHoldState.
        /// </summary>
        public enum HoldStates : int
        {
            OffHold = 0,
            RemoteHold,
            LocalHold
        }

        /// <summary>
        /// Initiating is an alias of Ringing, both 0, so the two can't be told apart at runtime;
        /// Connecting is therefore 1.
        /// </summary>
        public enum CallStates : int
        {
            Ringing = 0,
            Initiating = Ringing,
            Connecting,
            Connected,
            Failed,
            Ended
        }

        /// <summary>
        /// Member names are written verbatim into history request XML, so renaming one changes what
        /// is sent.
        /// </summary>
        public enum CallHistoryFilterTypes : int
        {
            all = 0,
            missed,
            received,
            dialed
        }

        /// <summary>
        /// Lowercase names are sent verbatim as the dial type attribute.
        /// </summary>
        public enum CallTypes : int
        {
            audio = 0,
            video,
            conference
        }

        public enum CallHistoryEntryTypes : int
        {
            Missed = 0,
            Received,
            Dialed
        }

        /// <summary>
        /// Member names are the type values sent in status requests; unknown marks changes
        /// ConvertApiStatusTypeToStatusTypes can't map, and HandleStatusChangeEvent never requests
        /// it.
        /// </summary>
        public enum StatusTypes : int
        {
            phone = 0,
            call,
            callHistory,
            missedCall,
            voiceMail,
            audioProperties,
            callOptions,
            deviceConfiguration,
            systemSettings,
            systemInformation,
            audioDevices,
            unknown
        }

        /// <summary>
        /// Each name becomes the path after GET /, so the spelling and case of members matter;
        /// checkVoiceMail and checkVoicemail are distinct paths.
        /// </summary>
        private enum ApiRequests : int
        {
            status = 0,
            checkVoiceMail,
            showHistory,
            audioProperties,
            dtmf,
            callOptions,
            bringToFront,
            call,		
            im,		    
            callVoicemail, 
            checkVoicemail, 
            endCall,		
            hold,	
            resume, 
            answer
        }

        /// <summary>
        /// Remembers the transport chosen by the latest StartClient so the next start can take the
        /// other; it is None only before the first start.
        /// </summary>
        private enum LastApiUsed: int
        {
            None,
            NamedPipe,
            WebSocket
        }
        #endregion

        #region private member variables
        /// <summary>
        /// At most one of the two client fields is set at a time, since StartClient stops both
        /// before creating one.
        /// </summary>
        private NamedPipeClient pipeClient;
        private WebSocketClient webSocketClient;
        private LastApiUsed lastApiUsed = LastApiUsed.None;
        /// <summary>
        /// Prefixed to every XML body this class builds.
        /// </summary>
        private const string XmlDeclaration = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n";
        /// <summary>
        /// Only changed by GetNextTransactionID; it is never reset, so IDs keep growing across
        /// restarts of the connection.
        /// </summary>
        private long m_LastTransactionID = 0;

        #endregion
    }
}
