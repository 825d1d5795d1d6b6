// Stand-in for the IAsyncResult of the Lync 2013 SDK's Begin/End operations (assembly
// Microsoft.Lync.Model): completed when the client answers the request.
using System;
using System.Threading;

namespace Microsoft.Lync.Model
{
    internal sealed class LyncAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private readonly AsyncCallback callback;
        private string error;

        internal LyncAsyncResult(AsyncCallback callback, object state)
        {
            this.callback = callback;
            AsyncState = state;
        }

        public object AsyncState { get; }

        public WaitHandle AsyncWaitHandle => done;

        public bool CompletedSynchronously => false;

        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Marks the operation done (error null) or failed and runs the caller's callback.
        /// </summary>
        internal void Complete(string error)
        {
            this.error = error;
            IsCompleted = true;
            done.Set();
            callback?.Invoke(this);
        }

        /// <summary>
        /// Waits for the client's answer; a refused operation throws as the SDK's End methods do.
        /// </summary>
        internal static void End(IAsyncResult asyncResult)
        {
            var result = (LyncAsyncResult)asyncResult;
            result.done.WaitOne();
            if (result.error != null)
            {
                throw new LyncClientException(result.error);
            }
        }
    }
}
