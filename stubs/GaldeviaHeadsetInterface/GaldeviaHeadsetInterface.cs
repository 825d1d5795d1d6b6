// Stand-in for the Galdevia one-X softphone's COM object HeadSetInterfaceLib.GaldeviaHeadsetInterface
// (there is no COM here). It is the local end of a stand-in softphone process (softphone/onexcui.c):
// Register connects to it over a loopback TCP socket whose port GALDEVIA_SOFTPHONE_PORT gives
// (default 47100), each method is sent as one line and waits for the softphone's "OK"/"ERROR"
// reply, and the event lines the softphone sends are raised through the connection point that
// 006's event provider advises its sinks on, as COM would. It prints what it receives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace HeadSetInterfaceLib
{
    public class GaldeviaHeadsetInterface : _IGaldeviaHeadsetInterfaceEvents_Event, IConnectionPointContainer
    {
        private const string PortVariable = "GALDEVIA_SOFTPHONE_PORT";
        private const int DefaultPort = 47100;
        private static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(5);

        private readonly EventConnectionPoint connectionPoint;
        private readonly _IGaldeviaHeadsetInterfaceEvents_EventProvider eventProvider;
        private readonly object sendLock = new object();
        private TcpClient client;
        private StreamWriter writer;
        private BlockingCollection<string> replies;

        public GaldeviaHeadsetInterface()
        {
            connectionPoint = new EventConnectionPoint(this);
            eventProvider = new _IGaldeviaHeadsetInterfaceEvents_EventProvider(this);
        }

        public void Register()
        {
            lock (sendLock)
            {
                Close();
                var port = int.TryParse(Environment.GetEnvironmentVariable(PortVariable), out var p) ? p : DefaultPort;
                client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                var stream = client.GetStream();
                writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
                replies = new BlockingCollection<string>();
                var reader = new StreamReader(stream);
                var lineReplies = replies;
                new Thread(() => ReadLines(reader, lineReplies)) { IsBackground = true, Name = "one-X softphone events" }.Start();
            }
            Send("Register");
        }

        public void Unregister()
        {
            Send("Unregister");
            lock (sendLock)
            {
                Close();
            }
        }

        public void AnswerCall(short nConnectionId) => Send("AnswerCall " + nConnectionId);

        public void HangupCall(short nConnectionId) => Send("HangupCall " + nConnectionId);

        public void HoldCall(short nConnectionId) => Send("HoldCall " + nConnectionId);

        public void UnholdCall(short nConnectionId) => Send("UnholdCall " + nConnectionId);

        public void MuteCall(short nConnectionId, short nMute) => Send("MuteCall " + nConnectionId + " " + nMute);

        public void UnmuteCall(short nConnectionId, short nMute) => Send("UnmuteCall " + nConnectionId + " " + nMute);

        public void MakeCall(string number, out short nConnectionId)
        {
            nConnectionId = short.Parse(Send("MakeCall " + number));
        }

        public event _IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventEventHandler SessionCreatedEvent
        {
            add { eventProvider.add_SessionCreatedEvent(value); }
            remove { eventProvider.remove_SessionCreatedEvent(value); }
        }

        public event _IGaldeviaHeadsetInterfaceEvents_EstablishedEventEventHandler EstablishedEvent
        {
            add { eventProvider.add_EstablishedEvent(value); }
            remove { eventProvider.remove_EstablishedEvent(value); }
        }

        public event _IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventEventHandler IncomingSessionEvent
        {
            add { eventProvider.add_IncomingSessionEvent(value); }
            remove { eventProvider.remove_IncomingSessionEvent(value); }
        }

        public event _IGaldeviaHeadsetInterfaceEvents_SessionEndedEventEventHandler SessionEndedEvent
        {
            add { eventProvider.add_SessionEndedEvent(value); }
            remove { eventProvider.remove_SessionEndedEvent(value); }
        }

        public event _IGaldeviaHeadsetInterfaceEvents_HeldEventEventHandler HeldEvent
        {
            add { eventProvider.add_HeldEvent(value); }
            remove { eventProvider.remove_HeldEvent(value); }
        }

        public event _IGaldeviaHeadsetInterfaceEvents_UnheldEventEventHandler UnheldEvent
        {
            add { eventProvider.add_UnheldEvent(value); }
            remove { eventProvider.remove_UnheldEvent(value); }
        }

        public event _IGaldeviaHeadsetInterfaceEvents_MuteStateEventEventHandler MuteStateEvent
        {
            add { eventProvider.add_MuteStateEvent(value); }
            remove { eventProvider.remove_MuteStateEvent(value); }
        }

        public event _IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventEventHandler SessionUpdatedEvent
        {
            add { eventProvider.add_SessionUpdatedEvent(value); }
            remove { eventProvider.remove_SessionUpdatedEvent(value); }
        }

        public event _IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventExEventHandler SessionCreatedEventEx
        {
            add { eventProvider.add_SessionCreatedEventEx(value); }
            remove { eventProvider.remove_SessionCreatedEventEx(value); }
        }

        public event _IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventExEventHandler IncomingSessionEventEx
        {
            add { eventProvider.add_IncomingSessionEventEx(value); }
            remove { eventProvider.remove_IncomingSessionEventEx(value); }
        }

        public event _IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventExEventHandler SessionUpdatedEventEx
        {
            add { eventProvider.add_SessionUpdatedEventEx(value); }
            remove { eventProvider.remove_SessionUpdatedEventEx(value); }
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(_IGaldeviaHeadsetInterfaceEvents).GUID)
            {
                // CONNECT_E_NOCONNECTION
                throw new COMException("No connection point for " + riid, unchecked((int)0x80040200));
            }
            ppCP = connectionPoint;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            // This stub throws instead of returning an enumerator, whereas the COM contract has
            // EnumConnectionPoints return one that lists the container's connection points.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends one method call and returns the text after "OK" in the softphone's reply.
        /// </summary>
        private string Send(string line)
        {
            lock (sendLock)
            {
                Console.WriteLine("one-X interface: " + line);
                if (writer == null)
                {
                    throw new COMException("Not registered with the softphone");
                }
                writer.WriteLine(line);
                if (!replies.TryTake(out var reply, ReplyTimeout))
                {
                    throw new COMException("The softphone did not answer " + line);
                }
                if (!reply.StartsWith("OK"))
                {
                    throw new COMException(reply);
                }
                return reply.Substring(2).Trim();
            }
        }

        private void ReadLines(StreamReader reader, BlockingCollection<string> lineReplies)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("OK") || line.StartsWith("ERROR"))
                    {
                        lineReplies.Add(line);
                    }
                    else
                    {
                        Console.WriteLine("one-X interface event: " + line);
                        connectionPoint.Raise(line.Split(' '));
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            // A call waiting for its reply fails at once when the softphone goes away.
            lineReplies.Add("ERROR the softphone closed the connection");
        }

        private void Close()
        {
            if (client != null)
            {
                client.Close();
                client = null;
                writer = null;
            }
        }

        /// <summary>
        /// The connection point of the event interface: the sinks 006's provider advises, and the
        /// calls of an event line on each of them.
        /// </summary>
        private sealed class EventConnectionPoint : IConnectionPoint
        {
            private readonly IConnectionPointContainer container;
            private readonly Dictionary<int, _IGaldeviaHeadsetInterfaceEvents> sinks = new Dictionary<int, _IGaldeviaHeadsetInterfaceEvents>();
            private int lastCookie;

            public EventConnectionPoint(IConnectionPointContainer container)
            {
                this.container = container;
            }

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                lock (sinks)
                {
                    pdwCookie = ++lastCookie;
                    // A sink that does not implement the event interface makes this cast throw
                    // InvalidCastException in this stub, whereas a COM connection point, by the
                    // IConnectionPoint contract, refuses it by returning CONNECT_E_CANNOTCONNECT.
                    sinks.Add(pdwCookie, (_IGaldeviaHeadsetInterfaceEvents)pUnkSink);
                }
            }

            public void Unadvise(int dwCookie)
            {
                lock (sinks)
                {
                    // This stub silently ignores a cookie that no sink was advised with, whereas
                    // the IConnectionPoint contract has Unadvise return CONNECT_E_NOCONNECTION for
                    // it.
                    sinks.Remove(dwCookie);
                }
            }

            public void GetConnectionInterface(out Guid pIID)
            {
                pIID = typeof(_IGaldeviaHeadsetInterfaceEvents).GUID;
            }

            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
            {
                ppCPC = container;
            }

            public void EnumConnections(out IEnumConnections ppEnum)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Raises "EventName arg [arg]" on every advised sink.
            /// </summary>
            public void Raise(string[] words)
            {
                Action<_IGaldeviaHeadsetInterfaceEvents> call;
                var a = words.Length > 1 ? short.Parse(words[1]) : (short)0;
                switch (words[0])
                {
                    case "SessionCreatedEvent": call = s => s.SessionCreatedEvent(a); break;
                    case "EstablishedEvent": call = s => s.EstablishedEvent(a); break;
                    case "IncomingSessionEvent": call = s => s.IncomingSessionEvent(a); break;
                    case "SessionEndedEvent": call = s => s.SessionEndedEvent(a); break;
                    case "HeldEvent": call = s => s.HeldEvent(a); break;
                    case "UnheldEvent": call = s => s.UnheldEvent(a); break;
                    case "MuteStateEvent": call = s => s.MuteStateEvent((ushort)a); break;
                    case "SessionUpdatedEvent": call = s => s.SessionUpdatedEvent(a); break;
                    case "SessionCreatedEventEx": call = s => s.SessionCreatedEventEx(a, words[2] == "1"); break;
                    case "IncomingSessionEventEx": call = s => s.IncomingSessionEventEx(a, words[2] == "1"); break;
                    case "SessionUpdatedEventEx": call = s => s.SessionUpdatedEventEx(a, short.Parse(words[2])); break;
                    default:
                        Console.WriteLine("one-X interface: unknown event " + words[0]);
                        return;
                }

                List<_IGaldeviaHeadsetInterfaceEvents> advised;
                lock (sinks)
                {
                    advised = new List<_IGaldeviaHeadsetInterfaceEvents>(sinks.Values);
                }
                advised.ForEach(call);
            }
        }
    }
}
