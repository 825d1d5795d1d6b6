/*
 * Wraps a named-pipe client that talks to the call service. The public API_ methods each build a
 * request object, serialize it with Newtonsoft.Json, and write it to the pipe with a fresh random
 * transaction id. Start must run before any request, because it creates the pipe and hooks its
 * events. Text received on the pipe is logged and handed to a new GaldeviaMessageParser, whose
 * MessageType decides which public event is raised. Call-status tables from Data are turned into
 * Call objects for OnCallStatus, and the pipe's connect, timeout and break events are forwarded as
 * OnConnected, OnTimeout and OnDisconnected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autofac;
using Newtonsoft.Json;

namespace GaldeviaOneXV3Integration.GaldeviaSDK
{
    public class GaldeviaPipeAPI
    {
        /// <summary>
        /// Sent in the register request. The constructor sets a fixed default, which callers may
        /// overwrite before calling RegisterRequest.
        /// </summary>
        public string ApplicationId { get; set; }

        private int _transactionId;
        /// <summary>
        /// Every read draws a new random number, so each request built below gets its own id, sent
        /// as a decimal string. Two reads in a row usually give different values.
        /// </summary>
        public int TransactionId
        {
            get { return RandomNumbGenerator(); }
            set { _transactionId = value; }
        }

        /// <summary>
        /// Null until Start runs. Every send goes through this property, so calling any API_ method
        /// before Start throws a NullReferenceException.
        /// </summary>
        private NamedPipe PipeClient { get; set; }

        private ILogger logger;

        public GaldeviaPipeAPI()
        {
            // Resolved from the shared Autofac container at construction, so ILogger must be
            // registered before this class is created; otherwise Resolve throws.
            logger = IocContainer.Container.Resolve<ILogger>();
            ApplicationId = "FenlarioGaldeviaIntegration";
            TransactionId = RandomNumbGenerator();
        }

        /* Random Numbers between [100000 - 999999] */
        public int RandomNumbGenerator()
        {
            // The upper bound of Random.Next is exclusive, which is why 1000000 is passed, so
            // every result has exactly six digits.
            return new Random().Next(100000, 1000000);
        }

        public event EventHandler OnConnected;

        public event EventHandler OnTimeout;

        public event EventHandler OnDisconnected;

        /// <summary>
        /// Raised once per received chunk whose last message is a call response, with one Call for
        /// each table in the parser's Data.
        /// </summary>
        public event EventHandler<CallStatusEventArgs> OnCallStatus;

        public event EventHandler<MuteStatusEventArgs> OnMuteStatus;

        /// <summary>
        /// Raised with empty args, so listeners learn only that a register reply arrived, not its
        /// transaction id.
        /// </summary>
        public event EventHandler<RegisterResponseEventArgs> OnRegisterStatus;

        /// <summary>
        /// Carries the code, text, user message and transaction id that the parser kept from the
        /// last error in the chunk.
        /// </summary>
        public event EventHandler<ErrorReceivedEventArgs> OnErrorReceived;

        /// <summary>
        /// Has the same members, in the same order, as the wire strings in
        /// GaldeviaMessageParser.ApiStringConstants.CallState. StringToCallState maps from those
        /// strings to these values.
        /// </summary>
        public enum CallStates
        {
            Originating,
            Alerting,
            Transferred,
            Ended,
            Ending,
            Established,
            Failed,
            FarEndRenegotiating,
            Held,
            Holding,
            Idle,
            Ignored,
            Initiating,
            RemoteAlerting,
            Renegotiating,
            Transferring,
            Unholding,
            VideoUpdating
        };

        /// <summary>
        /// Number and DisplayName may be null, which happens when a parsed table lacks those keys.
        /// CallState defaults to Originating, the first enum member.
        /// </summary>
        public class CallParticipant
        {
            public string Number { get; set; }

            public string DisplayName { get; set; }

            public CallStates CallState { get; set; }
        }

        public class Call
        {
            public Call(string callId, CallParticipant participantInfo, 
                        bool microphoneMuted)
            {
                CallId = callId;
                // Copies the given participant instead of storing it, so the caller may reuse or
                // change its object without affecting this Call.
                Participant = new CallParticipant
                {
                    Number = participantInfo.Number,
                    DisplayName = participantInfo.DisplayName,
                    CallState = participantInfo.CallState
                };

                MicrophoneMuted = microphoneMuted;
            }

            public string CallId { get; private set; }

            public CallParticipant Participant { get; private set; }

            public bool MicrophoneMuted { get; private set; }
        }

        public class CallStatusEventArgs : EventArgs
        {
            public CallStatusEventArgs(List<Call> callList)
            {
                // Copies the list, so handlers see a list that later changes to the caller's list
                // cannot alter. The Call objects inside are shared rather than copied.
                CallList = new List<Call>(callList);
            }

            public List<Call> CallList { get; private set; }
        }

        public class MuteStatusEventArgs : EventArgs
        {
            public MuteStatusEventArgs(bool microphoneMuted)
            {
                IsMicrophoneMuted = microphoneMuted;
            }

            public bool IsMicrophoneMuted { get; private set; }
        }

        public class RegisterResponseEventArgs : EventArgs
        {
            public RegisterResponseEventArgs()
            {
            }
        }

        public class ErrorReceivedEventArgs : EventArgs
        {
            public ErrorReceivedEventArgs(int errorCode, string errorText, string errorMessageToUser, string transactionId)
            {
                ErrorCode = errorCode;
                ErrorText = errorText;
                ErrorMessageToUser = errorMessageToUser;
                TransactionId = transactionId;
            }

            public int ErrorCode { get; private set; }

            public string ErrorText { get; private set; }

            public string ErrorMessageToUser { get; private set; }

            public string TransactionId { get; private set; }
        }

        /// <summary>
        /// Must run before RegisterRequest or any API_ method, because sending needs the pipe
        /// client this creates.
        /// </summary>
        public void Start(string pipeName)
        {
            StartPipeClient(pipeName);
        }

        /// <summary>
        /// Does nothing if Start was never called.
        /// </summary>
        public void Stop()
        {
            StopPipeClient();
        }

        public void RegisterRequest()
        {
            API_Register();
        }

        /// <summary>
        /// Handlers are attached before Start so they are in place for any connection or message
        /// event the pipe raises once it starts.
        /// </summary>
        private void StartPipeClient(string pipeName)
        {
            PipeClient = new NamedPipe(pipeName);

            PipeClient.OnReceivedMessage += OnReceivedMessage;
            PipeClient.OnPipeConnectionSuccess += OnPipeConnectionSuccess;
            PipeClient.OnPipeConnectionTimeout += OnPipeConnectionTimeout;
            PipeClient.OnPipeConnectionBroken += OnPipeConnectionBroken;

            PipeClient.Start();
        }

        private void StopPipeClient()
        {
            if (PipeClient != null)
            {
                PipeClient.Stop();
            }
        }

        private delegate void ReceivedMessageDelegate(object sender, ReceivedMessageEventArgs e);

        private void SendPipeMessage(string message)
        {
            PipeClient.Write(message);
        }

        /// <summary>
        /// Logs the text with trailing null characters trimmed but parses the untrimmed text,
        /// because the parser splits on null characters itself.
        /// </summary>
        private void OnReceivedMessage(object sender, ReceivedMessageEventArgs e)
        {
            logger.Write("AVAYAONEXV3: ------------------------- PIPE RECEIVED ---------------------------");
            logger.Write(e.Message.TrimEnd(new char[] { '\0' }));
            logger.Write("AVAYAONEXV3: -------------------------------------------------------------------");
            ParseIncomingMessage(e.Message);
        }

        private void OnPipeConnectionSuccess(object sender, System.EventArgs e)
        {
            // Copying the event to a local before the null check means a handler removed between
            // the check and the call cannot lead to invoking null. This instance is passed as the
            // sender instead of the pipe.
            var onConnected = OnConnected;
            if (onConnected != null)
            {
                onConnected(this, new System.EventArgs());
            }
        }

        private void OnPipeConnectionTimeout(object sender, System.EventArgs e)
        {
            // Uses the same copy-then-check pattern as OnPipeConnectionSuccess.
            var onTimeout = OnTimeout;
            if (onTimeout != null)
            {
                onTimeout(this, new System.EventArgs());
            }
        }

        private void OnPipeConnectionBroken(object sender, System.EventArgs e)
        {
            // Uses the same copy-then-check pattern; a broken pipe surfaces to listeners as
            // OnDisconnected.
            var onDisconnected = OnDisconnected;
            if (onDisconnected != null)
            {
                onDisconnected(this, new System.EventArgs());
            }
        }

        private void ParseIncomingMessage(string message)
        {
            // A fresh parser is created per chunk, since a parser instance parses only once. Only
            // the type of the chunk's last message selects the branch below, and the unknown type
            // raises nothing.
            GaldeviaMessageParser parser = new GaldeviaMessageParser(message);
            parser.ParseMessage();

            switch (parser.MessageType)
            {
                case GaldeviaMessageParser.ApiMessageType.RegisterResponse:
                    HandleRegisterResponseReceived();
                    break;

                case GaldeviaMessageParser.ApiMessageType.Error:
                    HandleErrorReceived(parser.ErrorCode, parser.ErrorText, parser.ErrorMessageToUser, parser.TransactionId);
                    break;

                case GaldeviaMessageParser.ApiMessageType.Response:
                    // Data holds tables from every message in the chunk, including empty ones from
                    // error or register messages that came earlier in it.
                    HandleResponse(parser.StatusType, parser.Data);
                    break;
            }
        }

        private void HandleResponse(GaldeviaMessageParser.ApiStatusType statusType, object data)
        {
            // The parser sets CallStatus together with Response, so call responses always reach
            // HandleCallStatus.
            if (statusType == GaldeviaMessageParser.ApiStatusType.CallStatus)
            {
                // The cast gives null for anything that is not an ArrayList, and the parser always
                // stores an ArrayList here.
                HandleCallStatus(data as ArrayList);
            }
        }

        private void HandleErrorReceived(int errorCode, string errorText, string errorMessageToUser, string transactionId)
        {
            var errorReceived = OnErrorReceived;
            if (errorReceived != null)
            {
                errorReceived(this, new ErrorReceivedEventArgs(errorCode, errorText, errorMessageToUser, transactionId));
            }
        }

        private void HandleRegisterResponseReceived()
        {
            var registerResp = OnRegisterStatus;
            if (registerResp != null)
            {
                registerResp(this, new RegisterResponseEventArgs());
            }
        }

        /// <summary>
        /// Matches the wire strings exactly and case-sensitively. Null, empty or unrecognized text,
        /// such as "Held" with a capital letter, returns Ended.
        /// </summary>
        private CallStates StringToCallState(string callStateString)
        {
            if (!string.IsNullOrEmpty(callStateString))
            {
                switch (callStateString)
                {
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Originating:
                        return CallStates.Originating;
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Alerting:
                        return CallStates.Alerting;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Transferred:
                        return CallStates.Transferred;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Ended:
                        return CallStates.Ended;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Ending:
                        return CallStates.Ending;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Established:
                        return CallStates.Established;                        
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Failed:
                        return CallStates.Failed;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.FarEndRenegotiating:
                        return CallStates.FarEndRenegotiating;
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Held:
                        return CallStates.Held;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Holding:
                        return CallStates.Holding;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Idle:
                        return CallStates.Idle;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Ignored:
                        return CallStates.Ignored;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Initiating:
                        return CallStates.Initiating;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.RemoteAlerting:
                        return CallStates.RemoteAlerting;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Renegotiating:
                        return CallStates.Renegotiating;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Transferring:
                        return CallStates.Transferring;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.Unholding:
                        return CallStates.Unholding;                       
                    case GaldeviaMessageParser.ApiStringConstants.CallState.VideoUpdating:
                        return CallStates.VideoUpdating;                        
                }
            }
            return CallStates.Ended;
        }

        /// <summary>
        /// Builds one Call per table in order, then raises OnCallStatus once with the whole list,
        /// even when the list is empty.
        /// </summary>
        private void HandleCallStatus(ArrayList calls)
        {
            List<Call> callEvents = new List<Call>();

            foreach(Hashtable callDetail in calls)
            {
                // Missing keys read as null: the call id, number and name stay null,
                // Convert.ToBoolean(null) gives false, and a null state becomes Ended. An empty
                // table from an error or unmatched message therefore becomes a Call with exactly
                // these values.
                string callId = (string)callDetail[GaldeviaMessageParser.ApiStringConstants.CallStatusResponse.CallId];
                bool muted = Convert.ToBoolean(callDetail[GaldeviaMessageParser.ApiStringConstants.CallStatusResponse.Muted]);
                string number = (string)callDetail[GaldeviaMessageParser.ApiStringConstants.CallStatusResponse.RemotePartyNumber];
                string name = (string)callDetail[GaldeviaMessageParser.ApiStringConstants.CallStatusResponse.RemotePartyName];
                // A non-string state value would make this cast throw, and the exception would
                // leave the handler without OnCallStatus being raised.
                CallStates state = StringToCallState((string)callDetail[GaldeviaMessageParser.ApiStringConstants.CallStatusResponse.CallStates]);
                CallParticipant participantInfo = new CallParticipant() { Number = number, DisplayName = name, CallState = state };

                Call call = new Call(callId, participantInfo, muted);

                callEvents.Add(call);
            }

            var callStatus = OnCallStatus;
            if (callStatus != null)
            {    
                callStatus(this, new CallStatusEventArgs(callEvents));
            }
        }

        /// <summary>
        /// Sends the register request built from ApplicationId and a fresh transaction id. No reply
        /// is awaited here; a register reply later raises OnRegisterStatus through
        /// ParseIncomingMessage.
        /// </summary>
        public void API_Register()
        {
            var registerJsonData = new JsonMessageParser.RegisterDetails
            {
                ApplicationId = ApplicationId,
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.RegisterRequest
            {
                RegisterRequestDetails = registerJsonData
            });

            SendPipeMessage(payload);
        }

        /// <summary>
        /// The unregister, disconnect, get-calls and active-audio-device requests carry only a
        /// transaction id, each in its own wrapper type.
        /// </summary>
        public void API_Unregister()
        {
            var registerJsonData = new JsonMessageParser.ResponseDetails
            {
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.UnregisterRequest
            {
                UnregisterRequestDetails = registerJsonData
            });

            SendPipeMessage(payload);
        }

        public void API_DisconnectRequest()
        {
            var registerJsonData = new JsonMessageParser.ResponseDetails
            {
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.DisconnectRequest
            {
                DisconnectRequestDetails = registerJsonData
            });

            SendPipeMessage(payload);
        }

        /// <summary>
        /// The reply is parsed as a single call detail, so a get-calls response yields at most one
        /// Call.
        /// </summary>
        public void API_GetCalls()
        {
            var jsonData = new JsonMessageParser.ResponseDetails
            {
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.GetCallsRequest
            {
                GetCallsRequestDetails = jsonData
            });

            SendPipeMessage(payload);
        }

        /// <summary>
        /// bool.ToString gives "True" or "False", so the flag is sent as that capitalized string
        /// rather than as a JSON boolean.
        /// </summary>
        public void API_MuteUnMuteCall(string callId, bool isMute)
        {
            var jsonData = new JsonMessageParser.MuteRequestDetails
            {
                CallId = callId,
                Muted = isMute.ToString(),                
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.MuteRequest
            {
                MuteRequestDetails = jsonData,   
            });

            SendPipeMessage(payload);
        }

        /// <summary>
        /// Hold and resume send the same request type and differ only in Held, which is "True" here
        /// and "False" in API_ResumeCall.
        /// </summary>
        public void API_HoldCall(string callId)
        {
            var jsonData = new JsonMessageParser.HoldRequestDetails
            {
                CallId = callId,
                Held = true.ToString(),
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.HoldRequest
            {
                HoldRequestDetails = jsonData               
            });

            SendPipeMessage(payload);
        }

        public void API_ResumeCall(string callId)
        {
            var jsonData = new JsonMessageParser.HoldRequestDetails
            {
                CallId = callId,
                Held = false.ToString(),
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.HoldRequest
            {
                HoldRequestDetails = jsonData               
            });

            SendPipeMessage(payload);
        }

        /// <summary>
        /// End, answer and ignore each send only the call id and a transaction id, each in its own
        /// request wrapper.
        /// </summary>
        public void API_EndCall(string callId)
        {
            var jsonData = new JsonMessageParser.CallDetails
            {
                CallId = callId,
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.TerminateRequest
            {
                TerminateRequestDetails = jsonData                
            });

            SendPipeMessage(payload);
        }

        public void API_AnswerCall(string callId)
        {
            var jsonData = new JsonMessageParser.CallDetails
            {
                CallId = callId,
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.AcceptRequest
            {
                AcceptRequestDetails = jsonData                
            });

            SendPipeMessage(payload);
        }

        public void API_IgnoreCall(string callId)
        {
            var jsonData = new JsonMessageParser.CallDetails
            {
                CallId = callId,
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.CallIgnoreRequest
            {
                CallIgnoreRequestDetails = jsonData                
            });

            SendPipeMessage(payload);
        }

        /// <summary>
        /// Video is always requested as "True", and the subject, conference and line-appearance
        /// fields are sent as empty strings rather than left out.
        /// </summary>
        public void API_MakeCall(string number)
        {
            var jsonData = new JsonMessageParser.MakeCallRequestDetails
            {                
                RemotePartyNumber = number,
                Video = true.ToString(),
                TransactionId = TransactionId.ToString(),
                Subject = string.Empty,
                ConferenceId = string.Empty,
                ConferencePasscode = string.Empty,
                LineAppearanceId = string.Empty,
                LineAppearanceOwner = string.Empty
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.MakeCallRequest
            {
                MakeCallRequestDetails = jsonData               
            });

            SendPipeMessage(payload);
        }

        /// <summary>
        /// Sends one key per request, so a sequence of digits needs one call per key.
        /// </summary>
        public void API_SendDTMF(string callId, char key)
        {
            var jsonData = new JsonMessageParser.DtmfRequestDetails
            {
                Dtmfstring = key.ToString(),
                CallId = callId,
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.DtmfRequest
            {
                DtmfRequestDetails = jsonData               
            });

            SendPipeMessage(payload);
        }

        /// <summary>
        /// isVideo is sent as "True" or "False" in the same way as the mute flag.
        /// </summary>
        public void API_VideoRequest(string callId, bool isVideo)
        {
            var jsonData = new JsonMessageParser.VideoRequestDetails
            {
                Video = isVideo.ToString(),
                CallId = callId,
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.VideoRequest
            {
                VideoRequestDetails = jsonData               
            });

            SendPipeMessage(payload);
        }

        /// <summary>
        /// isCamera goes into the Blockcamera field as "True" or "False".
        /// </summary>
        public void API_BlockCameraRequest(string callId, bool isCamera)
        {
            var jsonData = new JsonMessageParser.BlockCameraRequestDetails
            {
                Blockcamera = isCamera.ToString(),
                CallId = callId,
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.BlockCameraRequest
            {
                BlockCameraRequestDetails = jsonData                
            });

            SendPipeMessage(payload);
        }

        /// <summary>
        /// Like the unregister request, this carries only a transaction id.
        /// </summary>
        public void API_ActiveAudioDeviceRequest()
        {
            var jsonData = new JsonMessageParser.ResponseDetails
            {
                TransactionId = TransactionId.ToString()
            };

            string payload = JsonConvert.SerializeObject(new JsonMessageParser.ActiveAudioDeviceRequest
            {
                ActiveAudioDeviceRequestDetails = jsonData
            });            

            SendPipeMessage(payload);
        }
    }
}
