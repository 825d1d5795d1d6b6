using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldeviaOneXV3Integration
{
    /// <summary>
    /// Keeps every tracked call in one list. Alongside it is a second list of the calls in
    /// OnLocalHold, kept in the order they entered that state. A held call is the same object in
    /// both lists. AllCalls and OnHoldCalls hand out the live lists, so changes made straight on
    /// them skip the bookkeeping in EndCall and SetCallState.
    /// </summary>
    public class Calls : ICalls
    {
        #region Fields
        private readonly List<ICall> allCalls;
        private readonly List<ICall> onHoldCalls;
        #endregion


        #region ICalls

        /// <summary>
        /// Gets all calls.
        /// </summary>
        /// <value>
        /// All calls.
        /// </value>
        public List<ICall> AllCalls
        {
            get { return allCalls; }
        }

        /// <summary>
        /// Gets the on hold calls.
        /// </summary>
        /// <value>
        /// The on hold calls.
        /// </value>
        public List<ICall> OnHoldCalls
        {
            get { return onHoldCalls; }
        }

        public int NumberOfCalls
        {
            get
            {
                return allCalls.Count;
            }
        }
        #endregion //ICalls


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Calls"/> class.
        /// </summary>
        public Calls()
        {
            allCalls = new List<ICall>();
            onHoldCalls = new List<ICall>();
        }
        #endregion //Constructor


        #region Public methods

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            try
            {
                string callstring = string.Empty;
                // Each entry is followed by ", " and the last two characters are cut off. For
                // example, two calls give "A, B, " and then "A, B". With no calls the string stays
                // empty and is returned as it is.
                AllCalls.ForEach(c => callstring = callstring + c.ToString() + ", ");
                if (!string.IsNullOrEmpty(callstring))
                {
                    callstring = callstring.Substring(0, callstring.Length - 2);
                }
                return callstring;
            }
            catch (Exception e)
            {
                return "Exception : " + e.Message;
            }
        }
        /// <summary>
        /// Gets the conference calls.
        /// </summary>
        /// <param name="conferenceId">The conference identifier.</param>
        /// <returns></returns>
        public List<ICall> GetConferenceCalls(string conferenceId)
        {
            // This is an exact match. A null conferenceId finds the calls whose ConferenceId is
            // null, but not those whose ConferenceId is an empty string.
            return allCalls.Where(call => call.ConferenceId == conferenceId).ToList();
        }

        /// <summary>
        /// Gets the list of calls that are part of a Conference.
        /// </summary>
        /// <returns></returns>
        public List<ICall> GetConferenceCalls()
        {
            // A null ConferenceId and an empty one both count as not being part of a conference.
            return allCalls.Where(call => !string.IsNullOrEmpty(call.ConferenceId)).ToList();
        }

        /// <summary>
        /// Adds to the list a new call specified by its characteristics.
        /// </summary>
        /// <param name="callId">The call identifier.</param>
        /// <param name="callState">The call state.</param>
        /// <param name="callDirection">The call direction.</param>
        /// <param name="displayName">Display name.</param>
        /// <param name="conferenceId">The Conference Id in case of a conferenced call.</param>
        /// <param name="remotePartyNumber">The number of the calling or called party (for outbound or inbound calls respectively).</param>
        public void PlaceCall(string callId, CallState callState, CallDirection callDirection,
            string displayName = null, string conferenceId = null, string remotePartyNumber = null)
        {
            var call = new Call
            {
                CallId = callId,
                CallState = callState,
                CallDirection = callDirection,
                DisplayName = displayName,
                ConferenceId = conferenceId,
                RemotePartyNumber = remotePartyNumber
            };
            // Ids are not checked. A duplicate id adds a second entry, and FindCall and EndCall
            // only ever reach the first one.
            allCalls.Add(call);

            // Maintain a queue of calls on hold
            if (callState == CallState.OnLocalHold)
            {
                onHoldCalls.Add(call);
            }//end if
        }


        /// <summary>
        /// Gets the next on hold call, which is the first call on the list.
        /// </summary>
        /// <returns></returns>
        public ICall GetNextOnHoldCall()
        {
            // Calls are added to the end of the list when they go on hold, so this returns the one
            // held longest. Returns null when no call is on hold.
            return onHoldCalls.FirstOrDefault();
        }


        /// <summary>
        /// Returns true if any call whose state matches the argument is present, false otherwise.
        /// </summary>
        /// <param name="callState">State of the call.</param>
        /// <returns></returns>
        public bool Any(CallState callState)
        {
            return allCalls.Any(call => call.CallState == callState);
        }

        /// <summary>
        /// Finds a call specified by its identifier.
        /// </summary>
        /// <param name="callId">The call identifier.</param>
        /// <returns>The call or null if there's no call with the specified Id</returns>
        public ICall FindCall(string callId)
        {
            // Returns the first match, or null when no call has this id.
            return allCalls.FirstOrDefault(call => call.CallId == callId);
        }

        /// <summary>
        /// Finds a call specified by its call state.
        /// </summary>
        /// <param name="callState">State of the call.</param>
        /// <returns></returns>
        public ICall FindCall(CallState callState)
        {
            return allCalls.FirstOrDefault(call => call.CallState == callState);
        }

        /// <summary>
        /// Ends the call.
        /// </summary>
        /// <param name="callId">The call identifier.</param>
        public void EndCall(string callId)
        {
            var call = FindCall(callId);
            if (call != null)
            {
                // Only OnLocalHold calls are in the hold list, so the current state decides
                // whether the call must also be taken out of it.
                if (call.CallState == CallState.OnLocalHold)
                    onHoldCalls.Remove(call);
                allCalls.Remove(call);
            }//end if
        }

        /// <summary>
        /// Sets the state of the call.
        /// </summary>
        /// <param name="callId">The call identifier.</param>
        /// <param name="newCallState">New state of the call.</param>
        public void SetCallState(string callId, CallState newCallState)
        {
            // An unknown id is ignored without any error.
            var call = FindCall(callId);
            if (call!=null)
            {
                // Maintain a queue of on hold calls
                if ((call.CallState != CallState.OnLocalHold) && (newCallState == CallState.OnLocalHold))
                {
                    OnHoldCalls.Add(call);
                }
                // Only a change into or out of OnLocalHold touches the hold list. Setting
                // OnLocalHold again on a call that is already held does not add it a second time.
                if ((call.CallState == CallState.OnLocalHold) && (newCallState != CallState.OnLocalHold))
                {
                    OnHoldCalls.Remove(call);
                }
                // The state is assigned last because both checks compare the old state with the
                // new one.
                call.CallState = newCallState;
            }//end if
        }
        #endregion // Public methods
    }
}
