// Stand-in for the Lync 2013 SDK's AVModality and TransferOptions (assembly Microsoft.Lync.Model,
// namespace Microsoft.Lync.Model.Conversation.AudioVideo).
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation.AudioVideo
{
    public enum TransferOptions
    {
        BlindUnattended,
    }

    public class AVModality : Modality
    {
        internal AVModality(LyncClient client, string conversationId) : base(client, conversationId)
        {
        }

        /// <summary>
        /// Asks the client to transfer the call to the endpoint.
        /// </summary>
        public IAsyncResult BeginTransfer(ContactEndpoint targetEndpoint, TransferOptions transferOptions, AsyncCallback modalityCallback, object state)
        {
            return Client.Request(modalityCallback, state, "transfer", ConversationId, targetEndpoint.Uri);
        }

        /// <summary>
        /// Gives the call's state after the transfer; the stand-in client reports no participants.
        /// </summary>
        public void EndTransfer(out ModalityState modalityState, out IList<string> properties, IAsyncResult asyncResult)
        {
            LyncAsyncResult.End(asyncResult);
            modalityState = State;
            properties = new List<string>();
        }

        public void EndConnect(IAsyncResult asyncResult)
        {
            LyncAsyncResult.End(asyncResult);
        }

        public void EndForward(IAsyncResult asyncResult)
        {
            LyncAsyncResult.End(asyncResult);
        }
    }
}
