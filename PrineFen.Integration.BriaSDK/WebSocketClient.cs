using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PrineFen.Integration.BriaSDK
{
    /// <summary>
    /// Client end of the Bria API WebSocket. Start connects and receives in the background; each
    /// text message is one API message. Events are raised on the receiving thread, and none after
    /// Stop.
    /// </summary>
    public class WebSocketClient
    {
        private readonly Uri uri;
        private readonly object sendLock = new object();
        private ClientWebSocket socket;
        private CancellationTokenSource cancellation;
        private volatile bool stopping;

        public WebSocketClient(string url)
        {
            uri = new Uri(url);
        }

        public event EventHandler<ReceivedMessageEventArgs> OnReceivedMessage;

        public event EventHandler OnConnectionSuccess;

        /// <summary>
        /// Raised when the connection fails or the server closes it; there is no separate timeout.
        /// </summary>
        public event EventHandler OnConnectionBroken;

        public void Start()
        {
            stopping = false;
            socket = new ClientWebSocket();
            cancellation = new CancellationTokenSource();
            var webSocket = socket;
            var token = cancellation.Token;
            Task.Run(() => RunAsync(webSocket, token));
        }

        public void Stop()
        {
            stopping = true;
            cancellation?.Cancel();
            socket?.Abort();
            socket?.Dispose();
        }

        /// <summary>
        /// Sends one text message and waits until it is sent; throws while not connected.
        /// </summary>
        public void SendMessage(string message)
        {
            var bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
            lock (sendLock)
            {
                socket.SendAsync(bytes, WebSocketMessageType.Text, true, cancellation.Token).GetAwaiter().GetResult();
            }
        }

        private async Task RunAsync(ClientWebSocket webSocket, CancellationToken token)
        {
            try
            {
                await webSocket.ConnectAsync(uri, token).ConfigureAwait(false);
            }
            catch (Exception)
            {
                if (!stopping)
                    OnConnectionBroken?.Invoke(this, EventArgs.Empty);
                return;
            }

            if (!stopping)
                OnConnectionSuccess?.Invoke(this, EventArgs.Empty);

            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (!stopping)
                {
                    WebSocketReceiveResult result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), token).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;

                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        string text = Encoding.UTF8.GetString(message.ToArray());
                        message.SetLength(0);
                        if (!stopping)
                            OnReceivedMessage?.Invoke(this, new ReceivedMessageEventArgs(text));
                    }
                }
            }
            catch (Exception)
            {
            }

            if (!stopping)
                OnConnectionBroken?.Invoke(this, EventArgs.Empty);
        }
    }
}
