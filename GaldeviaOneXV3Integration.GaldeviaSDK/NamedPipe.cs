/*
 * Wraps a client connection to a local named pipe. Start connects with a one-second timeout and
 * raises the success or timeout event. On success it queues a thread-pool loop that reads raw
 * chunks and raises OnReceivedMessage for each one. Write sends a message followed by a NUL
 * through a lazily created, auto-flushing writer. Stop sets a flag the loop checks and closes the
 * stream; a zero-byte read, a lost connection or any read error raises OnPipeConnectionBroken.
 * Message and broken events fire on the pool thread, while success and timeout fire on the thread
 * that called Start.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Autofac;

namespace GaldeviaOneXV3Integration.GaldeviaSDK
{
    /// <summary>
    /// Carries one decoded chunk of pipe text to OnReceivedMessage handlers.
    /// </summary>
    public class ReceivedMessageEventArgs : EventArgs
    {
        public ReceivedMessageEventArgs(string message)
        {
            Message = message;
        }
        public string Message { get; private set; }
    }

    public class NamedPipe
    {
        #region fields
        private ILogger logger;
        private string m_PipeName { get; set; }
        private NamedPipeClientStream Pipe { get; set; }
        private StreamWriter PipeWriter { get; set; }
        private StreamReader PipeReader { get; set; }

        /// <summary>
        /// Set by Stop and never cleared. Calling Start again after Stop would connect, but the
        /// read loop would exit at once.
        /// </summary>
        private bool m_stopRequested;
        #endregion

        #region Interface
        public event EventHandler<ReceivedMessageEventArgs> OnReceivedMessage;
        public event EventHandler OnPipeConnectionSuccess;
        public event EventHandler OnPipeConnectionTimeout;
        public event EventHandler OnPipeConnectionBroken;
        #endregion

        #region ctor
        public NamedPipe(string pipeName)
        {
            // The logger is resolved from the Autofac container, so IocContainer must be built
            // before any NamedPipe is constructed.
            logger = IocContainer.Container.Resolve<ILogger>();
            m_PipeName = pipeName;
        }

        public void Start()
        {
            this.Pipe = CreateStream();
            if (Pipe != null)
            {
                // Reading runs on a pool thread, so Start returns as soon as the connection is
                // made.
                ThreadPool.QueueUserWorkItem(ReadFromPipe);
            }
        }

        public void Stop()
        {
            m_stopRequested = true;
            // Pipe is null when connecting timed out, hence the null-conditional calls.
            Pipe?.Close();
            Pipe?.Dispose();
        }
        #endregion

        #region Public

        public void Write(string message)
        {
            // When the pipe is missing, disconnected or not writable, the message is dropped
            // without any error.
            if (Pipe != null && Pipe.IsConnected && Pipe.CanWrite)
            {
                if (PipeWriter == null)
                {
                    PipeWriter = new StreamWriter(Pipe);
                    PipeWriter.AutoFlush = AutoFlushPipeWriter;
                }
                try
                {
                    // A NUL is appended after every message as its terminator; with AutoFlush on,
                    // each Write is flushed immediately.
                    PipeWriter.Write(message + "\0");
                }
                catch (Exception ex)
                {
                    logger.Write("AVAYAONEXV3: NamedPipe.Write - " + ex.ToString());
                    throw ex;
                }
            }
        }

        #endregion

        private bool AutoFlushPipeWriter => true;

        private NamedPipeClientStream CreateStream()
        {
            // "." names the local machine, and InOut lets the same stream serve both Write and the
            // read loop.
            var pipe = new NamedPipeClientStream(".", m_PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                if (!pipe.IsConnected)
                {
                    // Connect blocks for at most 1000 ms. Only a TimeoutException is handled here,
                    // so other connection errors propagate to the caller of Start.
                    pipe.Connect(1000);
                }
            }
            catch (TimeoutException)
            {
                RaiseOnPipeConnectionTimeout();
                return null;
            }
            PipeReader = new StreamReader(pipe);

            RaiseOnPipeConnectionSuccess();
            return pipe;
        }

        #region Private

        private string ExtractMessage(NamedPipeClientStream sReader)
        {
            // Each call makes a single Read of up to InBufferSize bytes, so one event holds at
            // most that many bytes. Nothing here joins chunks or splits text on the NUL
            // terminator.
            var readByte = new byte[sReader.InBufferSize];
            // No bytes read means the softphone closed its end; Mono's pipe stays IsConnected then, so
            // it is reported here as the broken pipe it is.
            if (sReader.Read(readByte, 0, sReader.InBufferSize) == 0)
            {
                throw new IOException("The softphone closed the pipe.");
            }
            return Encoding.UTF8.GetString(readByte, 0, readByte.Length);
        }

        private void ReadFromPipe(object state)
        {
            try
            {
                while (Pipe != null && !m_stopRequested)
                {
                    if (Pipe.IsConnected)
                    {
                        string message = ExtractMessage(Pipe);
                        RaiseOnReceivedMessage(message);
                    }
                    else
                    {
                        // Stop sets the flag, so the loop exits right after the broken event.
                        Stop();
                        RaiseOnPipeConnectionBroken();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Write("AVAYAONEXV3: NamedPipe.ReadFromPipe - " + ex.ToString());
                RaiseOnPipeConnectionBroken();
            }
        }

        #endregion Private

        private void RaiseOnReceivedMessage(string message)
        {
            this.OnReceivedMessage?.Invoke(this, new ReceivedMessageEventArgs(message.ToString()));
        }
        private void RaiseOnPipeConnectionSuccess()
        {
            this.OnPipeConnectionSuccess?.Invoke(this, new EventArgs());
        }
        private void RaiseOnPipeConnectionTimeout()
        {
            this.OnPipeConnectionTimeout?.Invoke(this, new EventArgs());
        }
        private void RaiseOnPipeConnectionBroken()
        {
            this.OnPipeConnectionBroken?.Invoke(this, new EventArgs());
        }
    }
}
