using System.Collections.Generic;

namespace PrineFen.Integration.BriaSDK
{
    /// <summary>
    /// The call state BriaClient keeps per softphone line between call status messages.
    /// </summary>
    public class CallStateHelperClass
    {
        /// <summary>
        /// One softphone call, identified by the softphone's call id. The remote parties start
        /// empty and are refilled from each call status message.
        /// </summary>
        public class PhoneLine
        {
            public string Id;

            public List<RemoteParty> RemoteParties;

            public BriaAPIWrapper.HoldStates HoldState;

            public bool IsRinging;

            public PhoneLine(string id)
            {
                Id = id;
                RemoteParties = new List<RemoteParty>();
                HoldState = BriaAPIWrapper.HoldStates.OffHold;
                IsRinging = false;
            }
        }

        /// <summary>
        /// One participant of a call as the softphone reported it.
        /// </summary>
        public class RemoteParty
        {
            public string Number;

            public string DisplayName;

            public long TimeInitiated;

            public BriaAPIWrapper.CallStates State;
        }
    }
}
