// Stand-in for the Lync 2013 SDK's Modality, ModalityTypes, ModalityState and
// ModalityStateChangedEventArgs (assembly Microsoft.Lync.Model, namespace
// Microsoft.Lync.Model.Conversation).
using System;

namespace Microsoft.Lync.Model.Conversation
{
    public enum ModalityTypes
    {
        /// <summary>
        /// The SDK's ModalityTypes also has InstantMessage, ContentSharing and ApplicationSharing;
        /// this stub has only audio/video.
        /// </summary>
        AudioVideo,
    }

    public enum ModalityState
    {
        Disconnected,
        Connecting,
        Notified,
        Joining,
        Connected,
        OnHold,
        Transferring,
    }

    public class ModalityStateChangedEventArgs : EventArgs
    {
        internal ModalityStateChangedEventArgs(ModalityState oldState, ModalityState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ModalityState OldState { get; }

        public ModalityState NewState { get; }
    }

    public class Modality
    {
        internal Modality(LyncClient client, string conversationId)
        {
            Client = client;
            ConversationId = conversationId;
        }

        public event EventHandler<ModalityStateChangedEventArgs> ModalityStateChanged;

        public ModalityState State { get; private set; }

        internal LyncClient Client { get; }

        internal string ConversationId { get; }

        /// <summary>
        /// Asks the client to put the call on hold.
        /// </summary>
        public IAsyncResult BeginHold(AsyncCallback modalityCallback, object state)
        {
            return Client.Request(modalityCallback, state, "hold", ConversationId);
        }

        public void EndHold(IAsyncResult asyncResult)
        {
            LyncAsyncResult.End(asyncResult);
        }

        /// <summary>
        /// Asks the client to take the held call back.
        /// </summary>
        public IAsyncResult BeginRetrieve(AsyncCallback modalityCallback, object state)
        {
            return Client.Request(modalityCallback, state, "retrieve", ConversationId);
        }

        public void EndRetrieve(IAsyncResult asyncResult)
        {
            LyncAsyncResult.End(asyncResult);
        }

        internal void SetState(ModalityState newState)
        {
            var oldState = State;
            State = newState;
            ModalityStateChanged?.Invoke(this, new ModalityStateChangedEventArgs(oldState, newState));
        }
    }
}
