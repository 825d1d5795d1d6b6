// Stand-in for the Lync 2013 SDK's ConversationManager and ConversationManagerEventArgs (assembly
// Microsoft.Lync.Model, namespace Microsoft.Lync.Model.Conversation).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Lync.Model.Conversation.AudioVideo;

namespace Microsoft.Lync.Model.Conversation
{
    public class ConversationManagerEventArgs : EventArgs
    {
        internal ConversationManagerEventArgs(Conversation conversation)
        {
            Conversation = conversation;
        }

        public Conversation Conversation { get; }
    }

    public class ConversationManager
    {
        private readonly LyncClient client;
        private readonly List<Conversation> conversations = new List<Conversation>();

        internal ConversationManager(LyncClient client)
        {
            this.client = client;
        }

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;

        /// <summary>
        /// The client's current conversations, as a snapshot.
        /// </summary>
        public IList<Conversation> Conversations
        {
            get
            {
                lock (conversations)
                {
                    return new ReadOnlyCollection<Conversation>(conversations.ToList());
                }
            }
        }

        /// <summary>
        /// A conversation the client reports for the first time is added (with its audio/video
        /// modality); a terminated one is dropped.
        /// </summary>
        internal void Update(string id, ConversationState state)
        {
            Conversation conversation;
            bool added = false;
            lock (conversations)
            {
                conversation = conversations.FirstOrDefault(c => c.Id == id);
                if (conversation == null)
                {
                    conversation = new Conversation(id, new AVModality(client, id));
                    conversations.Add(conversation);
                    added = true;
                }

                conversation.State = state;
                if (state == ConversationState.Terminated)
                {
                    // A terminated conversation leaves the list without any event, whereas the
                    // SDK's ConversationManager raises ConversationRemoved.
                    conversations.Remove(conversation);
                }
            }

            if (added)
            {
                ConversationAdded?.Invoke(this, new ConversationManagerEventArgs(conversation));
            }
        }

        internal void UpdateModality(string id, ModalityState state)
        {
            Conversation conversation;
            lock (conversations)
            {
                conversation = conversations.FirstOrDefault(c => c.Id == id);
            }

            ((AVModality)conversation?.Modalities[ModalityTypes.AudioVideo])?.SetState(state);
        }
    }
}
