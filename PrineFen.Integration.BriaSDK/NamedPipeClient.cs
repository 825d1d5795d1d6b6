using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace PrineFen.Integration.BriaSDK
{
    /// <summary>
    /// Client end of the Bria API named pipe on this machine. Start connects and reads on a
    /// thread of its own; each read is one API message. Events are raised on that thread, and
    /// none after Stop.
    /// </summary>
    public class NamedPipeClient
    {
        /// <summary>
        /// Large enough for one API message, so each read returns a whole message.
        /// </summary>
        private const int ReadBufferSize = 65536;

        private readonly string pipeName;
        private readonly object writeLock = new object();
        private NamedPipeClientStream pipe;
        private volatile bool stopping;

        public NamedPipeClient(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public event EventHandler<ReceivedMessageEventArgs> OnReceivedMessage;

        public event EventHandler OnPipeConnectionSuccess;

        /// <summary>
        /// Raised when no pipe server accepted the connection within the Start timeout.
        /// </summary>
        public event EventHandler OnPipeConnectionTimeout;

        /// <summary>
        /// Raised when the connection fails or the server closes the pipe.
        /// </summary>
        public event EventHandler OnPipeConnectionBroken;

        public void Start(int timeout)
        {
            stopping = false;
            pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            var thread = new Thread(() => Run(pipe, timeout)) { IsBackground = true, Name = "Bria API pipe " + pipeName };
            thread.Start();
        }

        public void Stop()
        {
            stopping = true;
            pipe?.Dispose();
        }

        /// <summary>
        /// Throws InvalidOperationException while the pipe is not connected.
        /// </summary>
        public void Write(string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            lock (writeLock)
            {
                pipe.Write(bytes, 0, bytes.Length);
                pipe.Flush();
            }
        }

        private void Run(NamedPipeClientStream stream, int timeout)
        {
            try
            {
                stream.Connect(timeout);
            }
            catch (TimeoutException)
            {
                if (!stopping)
                    OnPipeConnectionTimeout?.Invoke(this, EventArgs.Empty);
                return;
            }
            catch (Exception)
            {
                if (!stopping)
                    OnPipeConnectionBroken?.Invoke(this, EventArgs.Empty);
                return;
            }

            if (!stopping)
                OnPipeConnectionSuccess?.Invoke(this, EventArgs.Empty);

            var buffer = new byte[ReadBufferSize];
            try
            {
                int count;
                while (!stopping && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (!stopping)
                        OnReceivedMessage?.Invoke(this, new ReceivedMessageEventArgs(Encoding.UTF8.GetString(buffer, 0, count)));
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }

            if (!stopping)
                OnPipeConnectionBroken?.Invoke(this, EventArgs.Empty);
        }
    }
}
