/*
 * Models each message exchanged as JSON as a plain class. Newtonsoft.Json maps it through
 * JsonProperty names, so callers serialize a request object or deserialize text into the matching
 * response type. Every message is an outer object with one property, whose name is a versioned
 * type key, wrapping an inner details object. Nearly every inner object carries a transactionId.
 * Flags such as muted, held, video and blockcamera are typed as strings, so incoming text is kept
 * as is and requests send exactly the string that was set. Several wrappers reuse the same details
 * class, so one inner shape serves many message kinds.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace GaldeviaOneXV3Integration.GaldeviaSDK
{
    /// <summary>
    /// ExcludeFromCodeCoverage keeps these data-only types, and everything nested in them, out of
    /// coverage figures.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class JsonMessageParser
    {
        /// <summary>
        /// Wraps an update event whose Call.v1 entry is a single call object. It uses the same key
        /// as CallUpdatedEvents below, so which of the two fits depends on whether that entry
        /// arrives as an object or an array. Newtonsoft.Json throws when the JSON shape and the
        /// target type do not match.
        /// </summary>
        public class CallUpdatedEvent
        {
            [JsonProperty("vnd.galdevia.clientresources.call.UpdatedEvent.v1")]
            public GetCallsResponse GetCallsResponseDetail { get; set; }
        }
        /// <summary>
        /// List form of the update event: GetCallsResponses reads Call.v1 as an array, so one event
        /// can report several calls.
        /// </summary>
        public class CallUpdatedEvents
        {
            [JsonProperty("vnd.galdevia.clientresources.call.UpdatedEvent.v1")]
            public GetCallsResponses GetCallsResponseDetails { get; set; }
        }

        /// <summary>
        /// The call-control responses from here to MuteResponse each wrap GetCallsResponse under
        /// their own response key, so each yields one call's details plus a transactionId.
        /// </summary>
        public class BlockCameraResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.call.BlockCameraResponse.v1")]
            public GetCallsResponse BlockCameraResponseDetails { get; set; }
        }

        public class VideoResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.call.VideoResponse.v1")]
            public GetCallsResponse VideoCallResponseDetails { get; set; }
        }

        public class DtmfResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.call.DTMFResponse.v1")]
            public GetCallsResponse DtmfCallResponseDetails { get; set; }
        }

        public class CreateResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.call.CreateResponse.v1")]
            public GetCallsResponse CreateCallResponseDetails { get; set; }
        }

        public class AcceptResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.call.AcceptResponse.v1")]
            public GetCallsResponse AcceptCallResponseDetails { get; set; }
        }

        public class IgnoreResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.call.IgnoreResponse.v1")]
            public GetCallsResponse IgnoreCallResponseDetails { get; set; }
        }

        public class TerminateResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.call.TerminateResponse.v1")]
            public GetCallsResponse TerminateCallResponseDetails { get; set; }
        }

        public class HoldResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.call.HoldResponse.v1")]
            public GetCallsResponse HoldCallResponseDetails { get; set; }
        }

        public class MuteResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.call.MuteResponse.v1")]
            public GetCallsResponse MuteCallResponseDetails { get; set; }
        }

        /// <summary>
        /// Shares its key with GetCalls but reads only the transactionId. Deserializing a get-calls
        /// reply into this type therefore drops any call details and keeps just the transaction.
        /// </summary>
        public class NoCallResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.call.GetCallsResponse.v1")]
            public ResponseDetails NoCallResponseDetails { get; set; }
        }

        /// <summary>
        /// Registration reply, carrying only the transactionId.
        /// </summary>
        public class RegisterResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.RegisterResponse.v1")]
            public ResponseDetails RegisterResponseDetails { get; set; }
        }

        /// <summary>
        /// Shared details shape holding only a transactionId. It is used by the no-call and
        /// register responses and by the unregister, disconnect, get-calls and active-audio-device
        /// requests.
        /// </summary>
        public class ResponseDetails
        {
            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// Per-call fields as the JSON reports them. Every one is a string, including callState,
        /// muted and videoPossible, so any conversion to CallState or bool is left to whoever reads
        /// these objects.
        /// </summary>
        public class CallResponseDetails
        {
            [JsonProperty("remote")]
            public string Remote { get; set; }
            [JsonProperty("privacy")]
            public string Privacy { get; set; }
            [JsonProperty("subject")]
            public string Subject { get; set; }
            [JsonProperty("callState")]
            public string CallStates { get; set; }
            /// <summary>
            /// This wire name is all lower case, unlike the camel-case names around it; keep it
            /// exactly as written when editing.
            /// </summary>
            [JsonProperty("remoteidentityprivacy")]
            public string RemoteIdentityPrivacy { get; set; }

            [JsonProperty("remotePartyName")]
            public string RemotePartyName { get; set; }

            [JsonProperty("remotePartyNumber")]
            public string RemotePartyNumber { get; set; }

            [JsonProperty("callId")]
            public string CallId { get; set; }

            [JsonProperty("muted")]
            public string Muted { get; set; }

            [JsonProperty("videoDirection")]
            public string VideoDirection { get; set; }

            [JsonProperty("videoPossible")]
            public string VideoPossible { get; set; }
        }

        /// <summary>
        /// Inner details of a single-call response: one Call.v1 object and a transactionId.
        /// </summary>
        public class GetCallsResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.Call.v1")]
            public CallResponseDetails CallResponseDetail { get; set; }

            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// Same as GetCallsResponse except that Call.v1 is a list; only CallUpdatedEvents uses it.
        /// </summary>
        public class GetCallsResponses
        {
            [JsonProperty("vnd.galdevia.clientresources.Call.v1")]
            public List<CallResponseDetails> CallsResponseDetails { get; set; }

            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// Wrapper for the full get-calls reply; NoCallResponse gives a lighter reading of the same
        /// key.
        /// </summary>
        public class GetCalls
        {
            [JsonProperty("vnd.galdevia.clientresources.call.GetCallsResponse.v1")]
            public GetCallsResponse GetCallsResponse { get; set; }
        }

        /// <summary>
        /// Error reply. Its inner object carries display text, error text, an error code typed as a
        /// string, and a transactionId.
        /// </summary>
        public class ErrorMessage
        {
            [JsonProperty("vnd.galdevia.clientresources.Error.v1")]
            public ErrorMessageResponse ErrorMessageResponse { get; set; }
        }

        public class ErrorMessageResponse
        {
            [JsonProperty("displayMessage")]
            public string DisplayMessage { get; set; }

            [JsonProperty("errorMessage")]
            public string ErrorMessageText { get; set; }

            [JsonProperty("errorCode")]
            public string ErrorCode { get; set; }

            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// The keys recordingDevice.v1 and playbackDevice.v1 each hold an object with just a
        /// deviceName.
        /// </summary>
        public class ActiveAudioDeviceResponseDetails
        {
            [JsonProperty("recordingDevice.v1")]
            public RecordingDevice RecordingDeviceV1 { get; set; }

            [JsonProperty("playbackDevice.v1")]
            public PlaybackDevice PlaybackDeviceV1 { get; set; }

            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// Outer wrapper of the active-audio-device reply; the long property name spells out its
        /// JSON key.
        /// </summary>
        public class ActiveAudioDeviceResponse
        {
            [JsonProperty("vnd.galdevia.clientresources.device.ActiveAudioDeviceResponse.v1")]
            public ActiveAudioDeviceResponseDetails VndGaldeviaClientresourcesDeviceActiveAudioDeviceResponseV1 { get; set; }
        }
        public class RecordingDevice
        {
            [JsonProperty("deviceName")]
            public string DeviceName { get; set; }
        }

        public class PlaybackDevice
        {
            [JsonProperty("deviceName")]
            public string DeviceName { get; set; }
        }

        /// <summary>
        /// Register request details add an applicationId next to the transactionId.
        /// </summary>
        public class RegisterDetails
        {
            [JsonProperty("applicationId")]
            public string ApplicationId { get; set; }

            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// Register and unregister use keys without the call segment, unlike the call requests
        /// below.
        /// </summary>
        public class RegisterRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.RegisterRequest.v1")]
            public RegisterDetails RegisterRequestDetails { get; set; }
        }

        public class UnregisterRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.UnregisterRequest.v1")]
            public ResponseDetails UnregisterRequestDetails { get; set; }
        }

        public class DisconnectRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.DisconnectRequest.v1")]
            public ResponseDetails DisconnectRequestDetails { get; set; }
        }

        public class GetCallsRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.call.GetCallsRequest.v1")]
            public ResponseDetails GetCallsRequestDetails { get; set; }
        }

        /// <summary>
        /// Mute request; muted is sent as whatever string the caller sets.
        /// </summary>
        public class MuteRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.call.MuteRequest.v1")]
            public MuteRequestDetails MuteRequestDetails { get; set; }
        }

        public class MuteRequestDetails
        {
            [JsonProperty("callId")]
            public string CallId { get; set; }

            [JsonProperty("muted")]
            public string Muted { get; set; }

            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// Hold request, following the same pattern as mute but with a held string.
        /// </summary>
        public class HoldRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.call.HoldRequest.v1")]
            public HoldRequestDetails HoldRequestDetails { get; set; }
        }

        public class HoldRequestDetails
        {
            [JsonProperty("callId")]
            public string CallId { get; set; }

            [JsonProperty("held")]
            public string Held { get; set; }

            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// Terminate, accept and ignore requests all share CallDetails, so they differ only in the
        /// outer key.
        /// </summary>
        public class TerminateRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.call.TerminateRequest.v1")]
            public CallDetails TerminateRequestDetails { get; set; }
        }

        public class AcceptRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.call.AcceptRequest.v1")]
            public CallDetails AcceptRequestDetails { get; set; }
        }

        public class CallIgnoreRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.call.IgnoreRequest.v1")]
            public CallDetails CallIgnoreRequestDetails { get; set; }
        }

        /// <summary>
        /// Minimal details for requests that target one call: the callId and a transactionId.
        /// </summary>
        public class CallDetails
        {
            [JsonProperty("callId")]
            public string CallId { get; set; }

            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// Create-call request; its outer key says CreateRequest even though the class is named
        /// MakeCallRequest.
        /// </summary>
        public class MakeCallRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.call.CreateRequest.v1")]
            public MakeCallRequestDetails MakeCallRequestDetails { get; set; }
        }

        /// <summary>
        /// No NullValueHandling is set, so with default serializer settings, properties left unset
        /// are written as JSON nulls rather than omitted.
        /// </summary>
        public class MakeCallRequestDetails
        {
            [JsonProperty("remotePartyNumber")]
            public string RemotePartyNumber { get; set; }

            [JsonProperty("video")]
            public string Video { get; set; }

            [JsonProperty("subject")]
            public string Subject { get; set; }

            [JsonProperty("conferencePasscode")]
            public string ConferencePasscode { get; set; }

            [JsonProperty("conferenceId")]
            public string ConferenceId { get; set; }

            [JsonProperty("lineAppearanceOwner")]
            public string LineAppearanceOwner { get; set; }

            [JsonProperty("lineAppearanceId")]
            public string LineAppearanceId { get; set; }

            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }


        /// <summary>
        /// DTMF request; dtmfstring carries all the tone characters in one string.
        /// </summary>
        public class DtmfRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.call.DTMFRequest.v1")]
            public DtmfRequestDetails DtmfRequestDetails { get; set; }
        }

        public class DtmfRequestDetails
        {
            [JsonProperty("dtmfstring")]
            public string Dtmfstring { get; set; }

            [JsonProperty("callId")]
            public string CallId { get; set; }

            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// Video request; video is a string flag like the others.
        /// </summary>
        public class VideoRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.call.VideoRequest.v1")]
            public VideoRequestDetails VideoRequestDetails { get; set; }
        }

        public class VideoRequestDetails
        {
            [JsonProperty("video")]
            public string Video { get; set; }

            [JsonProperty("callId")]
            public string CallId { get; set; }

            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// Block-camera request; its wire name blockcamera is all lower case.
        /// </summary>
        public class BlockCameraRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.call.BlockCameraRequest.v1")]
            public BlockCameraRequestDetails BlockCameraRequestDetails { get; set; }
        }

        public class BlockCameraRequestDetails
        {
            [JsonProperty("blockcamera")]
            public string Blockcamera { get; set; }

            [JsonProperty("callId")]
            public string CallId { get; set; }

            [JsonProperty("transactionId")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// Active-audio-device request, carrying only a transactionId through ResponseDetails.
        /// </summary>
        public class ActiveAudioDeviceRequest
        {
            [JsonProperty("vnd.galdevia.clientresources.device.ActiveAudioDeviceRequest.v1")]
            public ResponseDetails ActiveAudioDeviceRequestDetails { get; set; }
        }

    }
}
