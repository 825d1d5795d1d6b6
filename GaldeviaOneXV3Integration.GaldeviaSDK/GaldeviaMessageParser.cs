/*
 * Turns text read from the pipe into typed results. The text is split into null-separated JSON
 * messages, and each message is classified by the resource-type marker it contains. The matching
 * parse method deserializes the message with Newtonsoft.Json into the JsonMessageParser types and
 * copies the call's fields into a Hashtable keyed by the CallStatusResponse constants. Results go
 * into public properties rather than being returned: MessageType, StatusType, TransactionId, the
 * error fields, and Data, an ArrayList of those tables. ParseMessage must be called after
 * construction, and it does its work only once per instance.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GaldeviaOneXV3Integration.GaldeviaSDK
{
    /// <summary>
    /// Each instance handles one chunk of pipe text. Create a new instance per read, because the
    /// parsed flag and the result properties are never reset.
    /// </summary>
    public class GaldeviaMessageParser
    {
        /// <summary>
        /// The quotes are part of the pattern, so the ordinal search in ParseUpdatedEvent matches
        /// only the complete quoted token, not a longer name that merely contains the same text.
        /// </summary>
        public static string callMemberName = "\"vnd.galdevia.clientresources.Call.v1\"";

        /// <summary>
        /// GaldeviaPipeAPI reads the tables back using these same constants, so writer and reader
        /// stay in step as long as both keep using the constants rather than literal strings.
        /// </summary>
        public class ApiStringConstants
        {
            public class CallStatusResponse
            {
                /// <summary>
                /// These are the keys of the Hashtable built for each call. AddCallDetails adds
                /// eight of them, and the Participants key holds an ArrayList rather than a call
                /// field.
                /// </summary>
                public const string CallId = "CallId";
                public const string RemotePartyName = "remotePartyName";
                public const string RemotePartyNumber = "remotePartyNumber";
                public const string Privacy = "privacy";
                public const string Subject = "subject";
                public const string CallStates = "callState";
                public const string Muted = "muted";
                public const string VideoPossible = "videoPossible";
                public const string VideoDirection = "videoDirection";
                public const string TransactionId = "transactionId";
                public const string Participants = "participants";
            }

            /// <summary>
            /// These are the call-state spellings as they appear on the wire, and several contain
            /// spaces. StringToCallState compares them by exact, case-sensitive equality, so any
            /// other case or spacing maps to Ended.
            /// </summary>
            public class CallState
            {
                public const string Originating = "originating";
                public const string Alerting = "alerting";                
                public const string Transferred = "transferred";
                public const string Ended = "ended";
                public const string Ending = "ending";
                public const string Established = "established";
                public const string Failed = "failed";
                public const string FarEndRenegotiating = "far-end renegotiating";
                public const string Held = "held";
                public const string Holding = "holding";
                public const string Idle = "idle";
                public const string Ignored = "ignored";
                public const string Initiating = "initiating";
                public const string RemoteAlerting = "remote alerting";
                public const string Renegotiating = "renegotiating";
                public const string Transferring = "transferring";
                public const string Unholding = "unholding";
                public const string VideoUpdating = "video updating";
            }            
        }

        /// <summary>
        /// Only StatusChange is ever assigned, and only for call responses. The constructor sets
        /// the unknown value, and nothing resets it between messages.
        /// </summary>
        public enum ApiEventType
        {
            UnknownEventType,            
            StatusChange
        }

        /// <summary>
        /// The type is picked for each message by marker text. After a read it reflects the last
        /// message of the chunk, and GaldeviaPipeAPI dispatches on that value.
        /// </summary>
        public enum ApiMessageType
        {
            UnknownMessageType,
            RegisterResponse,
            Response,
            Error
        }

        /// <summary>
        /// CallStatus is set for every message that is neither an error nor a register reply,
        /// including one that matches no known call marker.
        /// </summary>
        public enum ApiStatusType
        {
            UnknownStatusType,
            CallStatus
        }

        /// <summary>
        /// Set once the text has been split and parsed, so a repeated ParseMessage call returns
        /// without touching Data or the other properties.
        /// </summary>
        private bool _mIsParsed;
        private string _mMessage;
        /// <summary>
        /// Holds the tables for the second and later calls of an array update event. The message
        /// loop appends them after the first call's table and then clears the list, so they are not
        /// added again for the next message.
        /// </summary>
        private ArrayList _mExtraCallDetails = new ArrayList();

        /// <summary>
        /// Only stores the text. Nothing is parsed until ParseMessage runs, so until then the
        /// properties hold only their defaults.
        /// </summary>
        public GaldeviaMessageParser(string message)
        {
            _mMessage = message;
            MessageType = ApiMessageType.UnknownMessageType;
            EventType = ApiEventType.UnknownEventType;
        }

        /// <summary>
        /// Exceptions from error and register replies propagate out of here because those paths
        /// have no catch. Parse failures in call responses are swallowed inside their own methods.
        /// </summary>
        public void ParseMessage()
        {
            if (!_mIsParsed)
            {
                InternalParseMessage();
            }
        }

        public ApiMessageType MessageType { get; set; }

        /// <summary>
        /// Holds the id from the last message in the chunk that provided one. Call parsers set it
        /// even when the response carries no call detail.
        /// </summary>
        public string TransactionId { get; set; }

        public ApiEventType EventType { get; set; }

        public ApiStatusType StatusType { get; set; }

        /// <summary>
        /// Filled only by error replies, so it stays 0 for every other message type.
        /// </summary>
        public int ErrorCode { get; set; }

        public string ErrorText { get; set; }

        /// <summary>
        /// After parsing, this is an ArrayList of Hashtables in message order, with at least one
        /// table per message.
        /// </summary>
        public object Data { get; set; }

        public string ErrorMessageToUser { get; set; }

        private void InternalParseMessage()
        {            
            _mMessage = _mMessage.Replace("\r\n", "\n");

            // Messages are separated by null characters. Each piece is trimmed and blank pieces
            // are dropped, so "A\0 B\0\0" yields "A" and "B", and trailing terminators add no
            // empty message.
            var messages = from mess in _mMessage.Split('\0')
                               select mess.Trim() into tag
                               where !String.IsNullOrEmpty(tag)
                               select tag;
            // The query is lazy, so the splitting and trimming actually happen while this overload
            // enumerates it.
            InternalParseMessage(messages);

            // The flag is reached only if no exception escaped. After a throw it stays false, and
            // a later ParseMessage call parses the whole text again.
            _mIsParsed = true;
        }

        /// <summary>
        /// Copies eight fields of one call into the given table with Hashtable.Add, which throws on
        /// a key that is already present, so the table must start empty. Null field values are
        /// stored as null entries, which the reader turns into null strings, false, or Ended.
        /// </summary>
        private void AddCallDetails(Hashtable call, Hashtable participant, JsonMessageParser.CallResponseDetails calldet)     
        {
            call.Add(ApiStringConstants.CallStatusResponse.CallId, calldet.CallId);
            call.Add(ApiStringConstants.CallStatusResponse.Muted, calldet.Muted);
            call.Add(ApiStringConstants.CallStatusResponse.RemotePartyName, calldet.RemotePartyName);
            call.Add(ApiStringConstants.CallStatusResponse.RemotePartyNumber, calldet.RemotePartyNumber);
            call.Add(ApiStringConstants.CallStatusResponse.Subject, calldet.Subject);
            call.Add(ApiStringConstants.CallStatusResponse.VideoDirection, calldet.VideoDirection);
            call.Add(ApiStringConstants.CallStatusResponse.VideoPossible, calldet.VideoPossible);
            call.Add(ApiStringConstants.CallStatusResponse.CallStates, calldet.CallStates);
        }

        
        /// <summary>
        /// Unlike the call parsers, this method has no catch, so malformed error JSON or a missing
        /// wrapper throws out of ParseMessage to the caller.
        /// </summary>
        private void ParseErrorResponse(string message)
        {
            JsonMessageParser.ErrorMessageResponse responseData = JsonConvert.
                DeserializeObject<JsonMessageParser.ErrorMessage>(message).ErrorMessageResponse;
            TransactionId = responseData.TransactionId;
            ErrorCode = Convert.ToInt32(responseData.ErrorCode);
            ErrorText = responseData.ErrorMessageText;
            ErrorMessageToUser = responseData.DisplayMessage;
        }

        /// <summary>
        /// This shows the pattern the single-call parsers below share: deserialize into a wrapper
        /// type, keep its transaction id, and copy the one call detail if it is present. The result
        /// is a call table plus a one-element Participants list. If deserialization throws, the
        /// table comes back empty, although TransactionId may already have been set.
        /// </summary>
        private Hashtable ParseGetCallsResponse(string message)
        {
            Hashtable callDetails = new Hashtable();            
            ArrayList callParticipants = new ArrayList();

            try
            {
                JsonMessageParser.GetCallsResponse getCallResponse = JsonConvert.
                    DeserializeObject<JsonMessageParser.GetCalls>(message).GetCallsResponse;

                TransactionId = getCallResponse.TransactionId;

                // With no detail, neither call keys nor a Participants key are added, so the
                // reader sees an empty table and builds a Call with null fields from it.
                if (getCallResponse.CallResponseDetail != null)
                {
                    Hashtable participants = new Hashtable();
                    JsonMessageParser.CallResponseDetails callResponseDetails = getCallResponse.CallResponseDetail;
                    AddCallDetails(callDetails, participants, callResponseDetails);
                    callParticipants.Add(participants);
                    callDetails.Add(ApiStringConstants.CallStatusResponse.Participants, callParticipants);
                }
            }
            catch (Exception )
            {
                // don't do nothing right now
            }
            return callDetails;
        }

        /// <summary>
        /// An update event can carry either one call object or an array of calls under the call
        /// member. The shape is guessed from the raw text before deserializing, because each shape
        /// needs a different wrapper type.
        /// </summary>
        private Hashtable ParseUpdatedEvent(string message)
        {
            Hashtable callDetails = new Hashtable();
            ArrayList callParticipants = new ArrayList();

            try
            {
                bool bCallArrayDetail = false;
                // Example: for text like "...Call.v1":[{"callId":... the '[' comes before the
                // first '{' after the key, so the array form is used. For
                // "...Call.v1":{..."x":[...]} the '{' comes first, so the single-object form is
                // used.
                int pos = message.IndexOf(callMemberName, StringComparison.Ordinal);

                if (pos >= 0) // normal flow
                {
                    // from tie member move forward 
                    pos = pos + callMemberName.Length;

                    // The search starts just past the key's closing quote, so brackets earlier in
                    // the message do not affect the choice.
                    int posCallArrayBeginBracket = message.IndexOf('[', pos);

                    // if we find the [ and it is before any { it means the call member
                    // is an array

                    if (posCallArrayBeginBracket >= 0)
                    {
                        int posCallArrayBeginCurlyBracket = message.IndexOf('{', pos);
                        // When no '{' follows the key at all, a '[' on its own is enough to choose
                        // the array form.
                        bCallArrayDetail = (posCallArrayBeginCurlyBracket < 0 ||
                                            posCallArrayBeginBracket < posCallArrayBeginCurlyBracket);
                    }
                }
                else // for safety, this flow shouldn't happen
                {
                    // Without the key, the choice rests on whether any '[' appears anywhere in the
                    // text, even one nested inside a single call object.
                    bCallArrayDetail = message.Contains("["); // if any [ we assume is the format we need
                }

                if (bCallArrayDetail)
                {
                    JsonMessageParser.GetCallsResponses getCallsResponse = JsonConvert.
                    DeserializeObject<JsonMessageParser.CallUpdatedEvents>(message).GetCallsResponseDetails;

                    TransactionId = getCallsResponse.TransactionId;

                    // A null array leaves only the empty Participants list, which is added below.
                    if (getCallsResponse.CallsResponseDetails != null)
                    {
                        // The first call fills the returned table; each further call gets its own
                        // table, which is added to Data after the returned one.
                        bool firstCall = true;
                        // Calls are kept in array order: the first goes into the returned table,
                        // and the rest are queued in order for the message loop.
                        foreach (JsonMessageParser.CallResponseDetails callResponseDetails in getCallsResponse.CallsResponseDetails)
                        {
                            Hashtable participants = new Hashtable();
                            if (firstCall)
                            {
                                AddCallDetails(callDetails, participants, callResponseDetails);
                                callParticipants.Add(participants);
                                firstCall = false;
                            }
                            else
                            {
                                Hashtable otherCall = new Hashtable();
                                ArrayList otherParticipants = new ArrayList();
                                AddCallDetails(otherCall, participants, callResponseDetails);
                                otherParticipants.Add(participants);
                                otherCall.Add(ApiStringConstants.CallStatusResponse.Participants, otherParticipants);
                                _mExtraCallDetails.Add(otherCall);
                            }
                        }                        
                    }
                }
                else
                {
                    JsonMessageParser.GetCallsResponse getCallResponse = JsonConvert.
                    DeserializeObject<JsonMessageParser.CallUpdatedEvent>(message).GetCallsResponseDetail;

                    TransactionId = getCallResponse.TransactionId;

                    if (getCallResponse.CallResponseDetail != null)
                    {
                        Hashtable participants = new Hashtable();
                        JsonMessageParser.CallResponseDetails callResponseDetails = getCallResponse.CallResponseDetail;
                        AddCallDetails(callDetails, participants, callResponseDetails);
                        callParticipants.Add(participants);                        
                    }
                }
                // Reached for both shapes, so unlike the other parsers this table carries a
                // Participants key even when the event held no call.
                callDetails.Add(ApiStringConstants.CallStatusResponse.Participants, callParticipants);
            }
            catch (Exception )
            {
                // doesn't do anything 
            }
            // After an exception, the table keeps whatever was added before the throw, and any
            // extra-call tables already queued stay queued and are still appended by the message
            // loop.
            return callDetails;
        }

        /// <summary>
        /// Follows the single-call pattern of ParseGetCallsResponse, with the mute wrapper type.
        /// The returned muted value comes from the response, not from the request that was sent.
        /// </summary>
        private Hashtable ParseMuteResponse(string message)
        {
            Hashtable callDetails = new Hashtable();
            ArrayList callParticipants = new ArrayList();

            try
            {
                JsonMessageParser.GetCallsResponse getCallResponse = JsonConvert.
                    DeserializeObject<JsonMessageParser.MuteResponse>(message).MuteCallResponseDetails;

                TransactionId = getCallResponse.TransactionId;

                if (getCallResponse.CallResponseDetail != null)
                {                    
                    Hashtable participants = new Hashtable();
                    JsonMessageParser.CallResponseDetails callResponseDetails = getCallResponse.CallResponseDetail;
                    AddCallDetails(callDetails, participants, callResponseDetails);                    
                    callParticipants.Add(participants);
                    callDetails.Add(ApiStringConstants.CallStatusResponse.Participants, callParticipants);
                }
            }
            catch (Exception )
            {
                // doesn't do anything
            }
            return callDetails;
        }

        /// <summary>
        /// Follows the same single-call pattern, reading the hold wrapper. The call's new state
        /// arrives as its callState string.
        /// </summary>
        private Hashtable ParseHoldResponse(string message)
        {
            Hashtable callDetails = new Hashtable();
            ArrayList callParticipants = new ArrayList();

            try
            {
                JsonMessageParser.GetCallsResponse getCallResponse = JsonConvert.
                    DeserializeObject<JsonMessageParser.HoldResponse>(message).HoldCallResponseDetails;

                TransactionId = getCallResponse.TransactionId;

                if (getCallResponse.CallResponseDetail != null)
                {                    
                    Hashtable participants = new Hashtable();
                    JsonMessageParser.CallResponseDetails callResponseDetails = getCallResponse.CallResponseDetail;
                    AddCallDetails(callDetails, participants, callResponseDetails);                    
                    callParticipants.Add(participants);
                    callDetails.Add(ApiStringConstants.CallStatusResponse.Participants, callParticipants);
                }                
            }
            catch (Exception )
            {
                // doesn't do anything
            }
            return callDetails;
        }

        /// <summary>
        /// Follows the same single-call pattern, for the terminate wrapper.
        /// </summary>
        private Hashtable ParseTerminateResponse(string message)
        {
            Hashtable callDetails = new Hashtable();
            ArrayList callParticipants = new ArrayList();

            try
            {
                JsonMessageParser.GetCallsResponse getCallResponse = JsonConvert.
                    DeserializeObject<JsonMessageParser.TerminateResponse>(message).TerminateCallResponseDetails;

                TransactionId = getCallResponse.TransactionId;

                if (getCallResponse.CallResponseDetail != null)
                {
                    Hashtable participants = new Hashtable();
                    JsonMessageParser.CallResponseDetails callResponseDetails = getCallResponse.CallResponseDetail;
                    AddCallDetails(callDetails, participants, callResponseDetails);                    
                    callParticipants.Add(participants);
                    callDetails.Add(ApiStringConstants.CallStatusResponse.Participants, callParticipants);
                }
            }
            catch (Exception )
            {
                // doesn't do anything
            }
            return callDetails;
        }

        /// <summary>
        /// Follows the same single-call pattern, for the accept wrapper.
        /// </summary>
        private Hashtable ParseAcceptResponse(string message)
        {
            Hashtable callDetails = new Hashtable();
            ArrayList callParticipants = new ArrayList();

            try
            {
                JsonMessageParser.GetCallsResponse getCallResponse = JsonConvert.
                    DeserializeObject<JsonMessageParser.AcceptResponse>(message).AcceptCallResponseDetails;

                TransactionId = getCallResponse.TransactionId;

                if (getCallResponse.CallResponseDetail != null)
                {
                    Hashtable participants = new Hashtable();
                    JsonMessageParser.CallResponseDetails callResponseDetails = getCallResponse.CallResponseDetail;
                    AddCallDetails(callDetails, participants, callResponseDetails);                    
                    callParticipants.Add(participants);
                    callDetails.Add(ApiStringConstants.CallStatusResponse.Participants, callParticipants);
                }
            }

            catch (Exception )
            {
                // doesn't do anything
            }
            return callDetails;
        }

        /// <summary>
        /// Follows the same single-call pattern, for the ignore wrapper.
        /// </summary>
        private Hashtable ParseIgnoreResponse(string message)
        {
            Hashtable callDetails = new Hashtable();
            ArrayList callParticipants = new ArrayList();

            try
            {
                JsonMessageParser.GetCallsResponse getCallResponse = JsonConvert.
                    DeserializeObject<JsonMessageParser.IgnoreResponse>(message).IgnoreCallResponseDetails;

                TransactionId = getCallResponse.TransactionId;

                if (getCallResponse.CallResponseDetail != null)
                {
                    Hashtable participants = new Hashtable();
                    JsonMessageParser.CallResponseDetails callResponseDetails = getCallResponse.CallResponseDetail;
                    AddCallDetails(callDetails, participants, callResponseDetails);                    
                    callParticipants.Add(participants);
                    callDetails.Add(ApiStringConstants.CallStatusResponse.Participants, callParticipants);
                }
            }
            catch (Exception )
            {
                // doesn't do anything
            }
            return callDetails;
        }

        /// <summary>
        /// Follows the same single-call pattern, for the create wrapper. The returned call id is
        /// the one that later requests for this call need.
        /// </summary>
        private Hashtable ParseCreateResponse(string message)
        {
            Hashtable callDetails = new Hashtable();
            ArrayList callParticipants = new ArrayList();

            try
            {
                JsonMessageParser.GetCallsResponse getCallResponse = JsonConvert.
                    DeserializeObject<JsonMessageParser.CreateResponse>(message).CreateCallResponseDetails;

                TransactionId = getCallResponse.TransactionId;

                if (getCallResponse.CallResponseDetail != null)
                {
                    Hashtable participants = new Hashtable();
                    JsonMessageParser.CallResponseDetails callResponseDetails = getCallResponse.CallResponseDetail;
                    AddCallDetails(callDetails, participants, callResponseDetails);                    
                    callParticipants.Add(participants);
                    callDetails.Add(ApiStringConstants.CallStatusResponse.Participants, callParticipants);
                }
            }
            catch (Exception )
            {
                // doesn't do anything
            }
            return callDetails;
        }

        /// <summary>
        /// Follows the same single-call pattern, for the DTMF wrapper.
        /// </summary>
        private Hashtable ParseDtmfResponse(string message)
        {
            Hashtable callDetails = new Hashtable();
            ArrayList callParticipants = new ArrayList();

            try
            {
                JsonMessageParser.GetCallsResponse getCallResponse = JsonConvert.
                    DeserializeObject<JsonMessageParser.DtmfResponse>(message).DtmfCallResponseDetails;

                TransactionId = getCallResponse.TransactionId;

                if (getCallResponse.CallResponseDetail != null)
                {                    
                    Hashtable participants = new Hashtable();
                    JsonMessageParser.CallResponseDetails callResponseDetails = getCallResponse.CallResponseDetail;
                    AddCallDetails(callDetails, participants, callResponseDetails);                    
                    callParticipants.Add(participants);
                    callDetails.Add(ApiStringConstants.CallStatusResponse.Participants, callParticipants);
                }
            }
            catch (Exception )
            {
                // doesn't do anything
            }
            return callDetails;
        }

        /// <summary>
        /// Type fields are reset once per read, not per message, so with several messages the last
        /// one wins; every message adds at least one table to Data, even an error or register reply, which
        /// then appears as an empty table.
        /// </summary>
        private void InternalParseMessage(IEnumerable<string> messageArray)
        {
            // Collects tables from every message of this read and publishes them to Data only
            // after the loop, so Data is not assigned at all if an exception escapes partway
            // through.
            ArrayList callsDetail = new ArrayList();
            // EventType is not reset alongside these two, so it keeps its constructor value unless
            // a call response is seen.
            StatusType = ApiStatusType.UnknownStatusType;
            MessageType = ApiMessageType.UnknownMessageType;

            foreach (var message in messageArray)
            {                
                // Starts empty so that error, register and unmatched messages still contribute one
                // empty table.
                Hashtable callStatusDetail = new Hashtable();
                // Order matters here: the error marker is tested first, so a message that contains
                // both an error marker and a call marker is handled as an error.
                if (message.Contains("vnd.galdevia.clientresources.Error.v1"))
                {
                    MessageType = ApiMessageType.Error;
                    ParseErrorResponse(message);
                }
                else if (message.Contains("vnd.galdevia.clientresources.RegisterResponse.v1"))
                {
                    MessageType = ApiMessageType.RegisterResponse;
                    // This deserialization is not wrapped in a try, so malformed register JSON
                    // throws out to the caller of ParseMessage.
                    JsonMessageParser.ResponseDetails reg = JsonConvert.
                        DeserializeObject<JsonMessageParser.RegisterResponse>(message).RegisterResponseDetails;
                    TransactionId = reg.TransactionId;
                }
                else
                {
                    // Any message without the error or register marker is treated as a call
                    // response before its specific marker is checked. If no marker matches, the
                    // empty table from above is added.
                    StatusType = ApiStatusType.CallStatus;
                    MessageType = ApiMessageType.Response;
                    EventType = ApiEventType.StatusChange;                   

                    // The markers are tested as substrings in this order. The first match wins and
                    // the remaining checks are skipped.
                    if (message.Contains("vnd.galdevia.clientresources.call.GetCallsResponse.v1"))
                    {              
                        callStatusDetail = ParseGetCallsResponse(message);
                    }
                    else if (message.Contains("vnd.galdevia.clientresources.call.UpdatedEvent.v1"))
                    {
                        callStatusDetail = ParseUpdatedEvent(message);
                    }
                    else if (message.Contains("vnd.galdevia.clientresources.call.MuteResponse.v1"))
                    {
                        callStatusDetail = ParseMuteResponse(message);
                    }
                    else if (message.Contains("vnd.galdevia.clientresources.call.HoldResponse.v1"))
                    {
                        callStatusDetail = ParseHoldResponse(message);
                    }
                    else if (message.Contains("vnd.galdevia.clientresources.call.TerminateResponse.v1"))
                    {
                        callStatusDetail = ParseTerminateResponse(message);
                    }
                    else if (message.Contains("vnd.galdevia.clientresources.call.AcceptResponse.v1"))
                    {
                        callStatusDetail = ParseAcceptResponse(message);
                    }
                    else if (message.Contains("vnd.galdevia.clientresources.call.IgnoreResponse.v1"))
                    {
                        callStatusDetail = ParseIgnoreResponse(message);
                    }
                    else if (message.Contains("vnd.galdevia.clientresources.call.CreateResponse.v1"))
                    {
                        callStatusDetail = ParseCreateResponse(message);
                    }
                    else if (message.Contains("vnd.galdevia.clientresources.call.DTMFResponse.v1"))
                    {
                        callStatusDetail = ParseDtmfResponse(message);
                    }
                }
                // The message's own table goes in first, followed by any extra update-event calls,
                // which keeps each message's calls together and in array order.
                callsDetail.Add(callStatusDetail);
                callsDetail.AddRange(_mExtraCallDetails);
                // Cleared after every message so that a later message does not add the same tables
                // again.
                _mExtraCallDetails.Clear();
            }
            Data = callsDetail;
        }
    }
}
