// Stand-in for the Lync 2013 SDK's LyncClient (assembly Microsoft.Lync.Model). The real SDK talks to
// the running Lync client process; this one talks to the stand-in client (Client/, lync.exe) over the
// loopback TCP port that LYNC_STANDIN_PORT gives (default 5070). The client sends its state as
// tab-separated lines (state, self, endpoint, audiodevice, conversation, modality, then ready), and
// answers each request ("<id>\t<command>\t...") with done or fail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Device;

namespace Microsoft.Lync.Model
{
    /// <summary>
    /// The SDK's LyncClient also offers ContactManager, sign-in and other members that this stub
    /// lacks.
    /// </summary>
    public sealed class LyncClient
    {
        private const string PortVariable = "LYNC_STANDIN_PORT";
        private const int DefaultPort = 5070;

        private static readonly object ClientLock = new object();
        private static LyncClient client;

        private readonly TcpClient connection;
        private readonly StreamWriter writer;
        private readonly ManualResetEvent ready = new ManualResetEvent(false);
        private readonly Dictionary<int, LyncAsyncResult> pending = new Dictionary<int, LyncAsyncResult>();
        private int lastRequest;
        private bool connected = true;

        private LyncClient(TcpClient connection)
        {
            this.connection = connection;
            var stream = connection.GetStream();
            writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            Self = new Self(this);
            ConversationManager = new ConversationManager(this);
            DeviceManager = new DeviceManager();
            State = ClientState.Invalid;

            var reader = new Thread(() => Read(new StreamReader(stream, Encoding.UTF8))) { IsBackground = true, Name = "Lync client" };
            reader.Start();
            ready.WaitOne(5000);
        }

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;

        public ClientState State { get; private set; }

        public Self Self { get; }

        public ConversationManager ConversationManager { get; }

        public DeviceManager DeviceManager { get; }

        /// <summary>
        /// The client of the running Lync; throws ClientNotFoundException when none runs. The same
        /// object is returned while its client runs.
        /// </summary>
        public static LyncClient GetClient()
        {
            lock (ClientLock)
            {
                if (client == null || !client.connected)
                {
                    var value = Environment.GetEnvironmentVariable(PortVariable);
                    var port = string.IsNullOrEmpty(value) ? DefaultPort : int.Parse(value);
                    var connection = new TcpClient();
                    try
                    {
                        connection.Connect(IPAddress.Loopback, port);
                    }
                    catch (SocketException ex)
                    {
                        connection.Close();
                        throw new ClientNotFoundException("The Lync client is not running: " + ex.Message);
                    }

                    client = new LyncClient(connection);
                }

                return client;
            }
        }

        /// <summary>
        /// Sends a request to the client; the result completes when the client answers it.
        /// </summary>
        internal IAsyncResult Request(AsyncCallback callback, object state, params object[] fields)
        {
            var result = new LyncAsyncResult(callback, state);
            int id;
            lock (pending)
            {
                if (!connected)
                {
                    throw new LyncClientException("The Lync client has exited.");
                }

                id = ++lastRequest;
                pending.Add(id, result);
                writer.WriteLine(id + "\t" + string.Join("\t", fields));
            }

            return result;
        }

        private void Read(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Handle(line.Split('\t'));
                }
            }
            catch (IOException)
            {
            }

            // The client has exited: nobody is signed in any more, and requests in flight fail.
            List<LyncAsyncResult> failed;
            lock (pending)
            {
                connected = false;
                failed = new List<LyncAsyncResult>(pending.Values);
                pending.Clear();
            }

            failed.ForEach(r => r.Complete("The Lync client has exited."));
            SetState(ClientState.SignedOut);
            ready.Set();
            connection.Close();
        }

        private void Handle(string[] line)
        {
            switch (line[0])
            {
                case "state":
                    SetState((ClientState)Enum.Parse(typeof(ClientState), line[1]));
                    break;
                case "self":
                    Self.Contact.Update(int.Parse(line[1]), line[2]);
                    break;
                case "endpoint":
                    Self.Contact.AddEndpoint(new ContactEndpoint((ContactEndpointType)Enum.Parse(typeof(ContactEndpointType), line[1]), line[2], line[3]));
                    break;
                case "audiodevice":
                    DeviceManager.ActiveAudioDevice = new AudioDevice(line[1]);
                    break;
                case "conversation":
                    ConversationManager.Update(line[1], (ConversationState)Enum.Parse(typeof(ConversationState), line[2]));
                    break;
                case "modality":
                    ConversationManager.UpdateModality(line[1], (ModalityState)Enum.Parse(typeof(ModalityState), line[2]));
                    break;
                case "ready":
                    ready.Set();
                    break;
                case "done":
                case "fail":
                    LyncAsyncResult result;
                    lock (pending)
                    {
                        var id = int.Parse(line[1]);
                        pending.TryGetValue(id, out result);
                        pending.Remove(id);
                    }

                    result?.Complete(line[0] == "fail" ? line[2] : null);
                    break;
            }
        }

        private void SetState(ClientState newState)
        {
            var oldState = State;
            State = newState;
            if (oldState != newState)
            {
                StateChanged?.Invoke(this, new ClientStateChangedEventArgs(oldState, newState));
            }
        }
    }
}
