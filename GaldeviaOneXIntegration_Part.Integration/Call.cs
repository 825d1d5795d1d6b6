/*
 * Keeps every live call in static lists shared by the whole process. The constructor adds each
 * call to an all-calls list, and to a separate hold list when it starts on local hold.
 * SetCallState keeps the hold list in step with the call's state, and DeleteCall removes the call
 * from both lists. Lookups scan in insertion order and return the first match, so FindCall by
 * state and GetNextOnHoldCall give the oldest matching call. A static counter goes up on
 * construction and down on deletion.
 */
using System;
using System.Collections;

namespace GaldeviaOneXIntegration_Part.Integration
{
    internal class Call
    {
        private static ArrayList allCalls = new ArrayList();
        /// <summary>
        /// Holds only calls whose state is OnLocalHold, in the order they entered that state. Entry
        /// 0 is the call that has been held longest.
        /// </summary>
        private static ArrayList onHoldCalls = new ArrayList();
        public int conferenceId;
        public bool onRemotehold;
        public string calledParty;
        public string partnerDisplayName;
        /// <summary>
        /// Goes up in the constructor and down in DeleteCall. NumberOfCalls reports it without
        /// counting the list.
        /// </summary>
        private static int numberOfCalls = 0;
        private int callId;
        private CallState callState;
        private CallType callType;

        public Call(int callId, CallState callState, CallType callType)
        {
            this.callId = callId;
            this.callState = callState;
            this.callType = callType;
            // A conferenceId of 0 means the call is not part of a conference, as IsConferenceCall
            // tests.
            this.conferenceId = 0;
            this.onRemotehold = false;
            this.calledParty = "";
            this.partnerDisplayName = "";
            numberOfCalls++;
            Call.allCalls.Add(this);
            if (callState == CallState.OnLocalHold) Call.onHoldCalls.Add(this);
        }
        public int CallId
        {
            get { return this.callId;}
        }

        public static int NumberOfCalls()
        {
            return numberOfCalls;
        }

        public static ArrayList GetAllCalls()
        {
            // Returns a shallow copy, so callers can loop over it while DeleteCall removes entries
            // from the live list.
            return (ArrayList) allCalls.Clone();
        }

        /// <summary>
        /// Passing 0 returns every call that is not in a conference, because 0 is the
        /// non-conference marker.
        /// </summary>
        public static ArrayList GetConferenceCalls(int conferenceID)
        {
            ArrayList confCalls = new ArrayList();
            foreach (Call call in Call.allCalls)
                if (call.conferenceId == conferenceID)
                    confCalls.Add(call);

            return confCalls;
        }

        public static Call GetNextOnHoldCall()
        {
            if (Call.onHoldCalls.Count == 0)
                return null;
            
            return (Call) Call.onHoldCalls[0];
        }

        public static Call FindCall(int callId)
        {
            foreach (Call call in Call.allCalls)
                if (call.callId == callId)
                    return call;

            return null;
        }

        public static Call FindCall(CallState callState)
        {
            foreach (Call call in Call.allCalls)
                if (call.callState == callState)
                    return call;

            return null;
        }

        public static bool Any(CallState callState)
        {
            return FindCall(callState) != null;
        }

        public void DeleteCall()
        {
            numberOfCalls--;
            if (this.callState == CallState.OnLocalHold)
                Call.onHoldCalls.Remove(this);

            Call.allCalls.Remove(this);
        }

        public CallState GetCallState()
        {
            return this.callState;
        }

        public CallType GetCallType()
        {
            return this.callType;
        }

        public bool IsConferenceCall()
        {
            return this.conferenceId != 0;
        }

        /// <summary>
        /// The hold list changes only when the state crosses the OnLocalHold boundary. Setting
        /// OnLocalHold twice therefore adds no duplicate, and leaving any other state does not
        /// touch the list.
        /// </summary>
        public void SetCallState(CallState newCallState)
        {
            if ((this.callState != CallState.OnLocalHold) && (newCallState == CallState.OnLocalHold))
                Call.onHoldCalls.Add(this);

            if ((this.callState == CallState.OnLocalHold) && (newCallState != CallState.OnLocalHold))
                Call.onHoldCalls.Remove(this);

            this.callState = newCallState;
        }

        public override string ToString()
        {
            return String.Format("Id: {0}, type: {1}, state: {2}, calledParty: {3}", this.callId, this.callType, this.callState, this.calledParty);
        }
    }

}
