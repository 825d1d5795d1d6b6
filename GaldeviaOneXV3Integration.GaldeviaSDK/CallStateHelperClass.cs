/*
 * Holds the state of one phone line: a string id, a remote party that the constructor creates
 * empty, and a microphone-muted flag that starts false.
 */
using GaldeviaOneXV3Integration.GaldeviaSDK;

namespace GaldeviaOneXV3Integration.GaldeviaSDK
{    
    public class CallStateHelperClass
    {
        public class PhoneLine
        {
            public string Id;

            public GaldeviaPipeAPI.CallParticipant RemoteParty;

            public bool microphoneMuted;

            public PhoneLine(string id)
            {
                Id = id;
                RemoteParty = new GaldeviaPipeAPI.CallParticipant();
            }
        }
    }
    
}
