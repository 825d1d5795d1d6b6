using System.Collections.Generic;

namespace GaldeviaOneXV3Integration
{
    /// <summary>
    /// ICalls interface
    /// </summary>
    public interface ICalls
    {
        /// <summary>
        /// All calls
        /// </summary>
        List<ICall> AllCalls { get; }

        /// <summary>
        /// On hold calls
        /// </summary>
        List<ICall> OnHoldCalls { get; }

        /// <summary>
        /// Number of calls
        /// </summary>
        int NumberOfCalls { get; }

        /// <summary>
        /// Place a call
        /// </summary>
        /// <param name="callId">CallId</param>
        /// <param name="callState">CallState</param>
        void PlaceCall(string callId, CallState callState, CallDirection callDirection, string displayName = null,
                        string conferenceId = null, string remotePartyNumber = null);

        /// <summary>
        /// End a call
        /// </summary>
        /// <param name="callId">CallId</param>
        void EndCall(string callId);

        /// <summary>
        /// Set the callstate
        /// </summary>
        /// <param name="callId">CallId</param>
        /// <param name="newCallState">CallState</param>
        void SetCallState(string callId, CallState newCallState);

        /// <summary>
        /// Get the calls in a conference
        /// </summary>
        /// <param name="conferenceId">ConferenceId</param>
        /// <returns>List of calls in conference</returns>
        List<ICall> GetConferenceCalls(string conferenceId);

        /// <summary>
        /// Get the calls in a conference
        /// </summary>
        /// <returns>List of calls in conference</returns>
        List<ICall> GetConferenceCalls();

        /// <summary>
        /// Get the one call on hold if there is one
        /// </summary>
        /// <returns>The one call on hold or null</returns>
        ICall GetNextOnHoldCall();

        /// <summary>
        /// Find a call
        /// </summary>
        /// <param name="callId">CallId</param>
        /// <returns>A call</returns>
        ICall FindCall(string callId);

        /// <summary>
        /// Is there a call in the call state
        /// </summary>
        /// <param name="callState">CallState</param>
        /// <returns>True if a call is in the call state</returns>
        bool Any(CallState callState);

        /// <summary>
        /// Find a call
        /// </summary>
        /// <param name="callState">CallState</param>
        /// <returns>A call</returns>
        ICall FindCall(CallState callState);



        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        string ToString();
    }
}
