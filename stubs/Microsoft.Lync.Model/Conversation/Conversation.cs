// Stand-in for the Lync 2013 SDK's Conversation and ConversationState (assembly
// Microsoft.Lync.Model, namespace Microsoft.Lync.Model.Conversation).
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation
{
    public enum ConversationState
    {
        Active,
        Terminated,
    }

    public class Conversation
    {
        internal Conversation(string id, Modality audioVideo)
        {
            Id = id;
            // Only audio/video is present; in the SDK this dictionary also holds instant messaging
            // and other modalities.
            Modalities = new Dictionary<ModalityTypes, Modality> { { ModalityTypes.AudioVideo, audioVideo } };
        }

        internal string Id { get; }

        public ConversationState State { get; internal set; }

        public IDictionary<ModalityTypes, Modality> Modalities { get; }
    }
}
