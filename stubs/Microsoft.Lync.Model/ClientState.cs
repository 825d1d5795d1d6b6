// Stand-in for the Lync 2013 SDK's ClientState and ClientStateChangedEventArgs (assembly
// Microsoft.Lync.Model).
using System;

namespace Microsoft.Lync.Model
{
    /// <summary>
    /// The SDK's enum also has Uninitialized and ShuttingDown, absent here.
    /// </summary>
    public enum ClientState
    {
        Invalid = -1,
        SignedOut = 1,
        SigningIn = 2,
        SignedIn = 3,
        SigningOut = 4,
    }

    public class ClientStateChangedEventArgs : EventArgs
    {
        internal ClientStateChangedEventArgs(ClientState oldState, ClientState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ClientState OldState { get; }

        public ClientState NewState { get; }
    }
}
