// Stand-in for the Galdevia Equinox softphone, as the one-X V3 plug-in (043) reaches it: the process
// named "Galdevia Equinox" (run it as the runtime copy of that name, see the csproj) serving the client
// SDK named pipe "GaldeviaCSDK-" + user name, JSON messages each ended by a NUL character.
//
// It prints every message it receives and answers what 043 reads:
//   RegisterRequest            -> RegisterResponse.v1
//   call.GetCallsRequest       -> call.GetCallsResponse.v1 (one per call; without calls, one without a call)
//   call.AcceptRequest         -> call.UpdatedEvent.v1 "established"
//   call.TerminateRequest      -> call.UpdatedEvent.v1 "ended"
//   call.IgnoreRequest         -> call.UpdatedEvent.v1 "ignored"
//   call.HoldRequest           -> call.UpdatedEvent.v1 "held" (held True) or "established" (held False)
//   call.MuteRequest           -> call.UpdatedEvent.v1 with the new "muted"
//   call.CreateRequest         -> a new call, call.UpdatedEvent.v1 "remote alerting"
//   a call id it does not know -> Error.v1
// Unregister, Disconnect, DTMF, ActiveAudioDevice and other requests are printed only.
// Typed commands on stdin act on the softphone side:
//   incoming <number> [name]   a call comes in ("alerting")
//   call <number>              the user places a call in the softphone ("remote alerting")
//   answer [id]                the far end answers a call placed from here ("established")
//   end [id]                   the far end ends the call ("ended")
//   hold [id] | resume [id]    the call is held / taken back ("held" / "established")
//   calls                      lists the calls
//   quit
// Without an id the command acts on the newest call.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GaldeviaSoftphone
{
    internal static class Program
    {
        private const string Prefix = "vnd.galdevia.clientresources.";

        private static readonly object Sync = new object();
        private static readonly List<Stream> Clients = new List<Stream>();
        private static readonly List<Call> Calls = new List<Call>();
        private static int nextCallId = 1;

        private sealed class Call
        {
            public string CallId;
            public string Number;
            public string Name;
            public string State;
            public bool Muted;
        }

        private static int Main()
        {
            var pipeName = "GaldeviaCSDK-" + Environment.UserName;
            new Thread(() => Serve(pipeName)) { IsBackground = true }.Start();
            Print("Galdevia softphone stand-in listening on pipe {0}", pipeName);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "quit" || words[0] == "exit")
                {
                    break;
                }
                lock (Sync)
                {
                    Command(words);
                }
            }
            return 0;
        }

        private static void Command(string[] words)
        {
            var argument = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "incoming":
                    if (argument == null)
                    {
                        Print("usage: incoming <number> [name]");
                        return;
                    }
                    var call = new Call
                    {
                        CallId = (nextCallId++).ToString(),
                        Number = argument,
                        Name = words.Length > 2 ? string.Join(" ", words.Skip(2)) : string.Empty,
                        State = "alerting",
                    };
                    Calls.Add(call);
                    Print("Incoming call {0} from {1}", call.CallId, call.Number);
                    SendUpdated(call);
                    break;
                case "call":
                    if (argument == null)
                    {
                        Print("usage: call <number>");
                        return;
                    }
                    PlaceCall(argument, string.Empty);
                    break;
                case "answer":
                    ChangeState(argument, "established");
                    break;
                case "end":
                    ChangeState(argument, "ended");
                    break;
                case "hold":
                    ChangeState(argument, "held");
                    break;
                case "resume":
                    ChangeState(argument, "established");
                    break;
                case "calls":
                    Calls.ForEach(c => Print("call {0}: {1} {2} {3}{4}", c.CallId, c.Number, c.Name, c.State, c.Muted ? " muted" : ""));
                    Print("{0} call(s)", Calls.Count);
                    break;
                default:
                    Print("commands: incoming <number> [name] | call <number> | answer [id] | end [id] | hold [id] | resume [id] | calls | quit");
                    break;
            }
        }

        private static void PlaceCall(string number, string transactionId)
        {
            var call = new Call { CallId = (nextCallId++).ToString(), Number = number, Name = string.Empty, State = "remote alerting" };
            Calls.Add(call);
            Print("Call {0} to {1} remote alerting", call.CallId, number);
            SendUpdated(call, transactionId);
        }

        private static void ChangeState(string callId, string state)
        {
            var call = callId == null ? Calls.LastOrDefault() : Calls.FirstOrDefault(c => c.CallId == callId);
            if (call == null)
            {
                Print("no call {0}", callId ?? string.Empty);
                return;
            }
            call.State = state;
            Print("Call {0} {1}", call.CallId, state);
            SendUpdated(call);
        }

        /// <summary>
        /// Accepts one client after another; every client is read on its own thread.
        /// </summary>
        private static void Serve(string pipeName)
        {
            while (true)
            {
                var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                server.WaitForConnection();
                lock (Sync)
                {
                    Clients.Add(server);
                }
                Print("client connected");
                new Thread(() => Read(server)) { IsBackground = true }.Start();
            }
        }

        private static void Read(Stream client)
        {
            var pending = new List<byte>();
            var buffer = new byte[65536];
            try
            {
                int count;
                while ((count = client.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.AddRange(buffer.Take(count));
                    int end;
                    while ((end = pending.IndexOf(0)) >= 0)
                    {
                        var message = Encoding.UTF8.GetString(pending.Take(end).ToArray()).Trim();
                        pending.RemoveRange(0, end + 1);
                        if (message.Length > 0)
                        {
                            lock (Sync)
                            {
                                Receive(client, message);
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            lock (Sync)
            {
                Clients.Remove(client);
            }
            client.Dispose();
            Print("client disconnected");
        }

        private static void Receive(Stream client, string message)
        {
            Print("received: {0}", message);
            JProperty request;
            try
            {
                request = JObject.Parse(message).Properties().First();
            }
            catch (Exception ex)
            {
                Send(client, Error("", "400", "Malformed request: " + ex.Message));
                return;
            }

            var details = request.Value as JObject ?? new JObject();
            var transactionId = (string)details["transactionId"] ?? string.Empty;
            var callId = (string)details["callId"];
            var name = request.Name.StartsWith(Prefix) ? request.Name.Substring(Prefix.Length) : request.Name;
            var call = Calls.FirstOrDefault(c => c.CallId == callId);

            switch (name)
            {
                case "RegisterRequest.v1":
                    Print("Register {0}", (string)details["applicationId"]);
                    Send(client, Envelope("RegisterResponse.v1", new JObject { ["transactionId"] = transactionId }));
                    return;
                case "UnregisterRequest.v1":
                    Print("Unregister");
                    return;
                case "DisconnectRequest.v1":
                    Print("Disconnect");
                    return;
                case "call.GetCallsRequest.v1":
                    Print("GetCalls: {0} call(s)", Calls.Count);
                    if (Calls.Count == 0)
                    {
                        Send(client, Envelope("call.GetCallsResponse.v1", new JObject { ["transactionId"] = transactionId }));
                    }
                    foreach (var c in Calls)
                    {
                        Send(client, Envelope("call.GetCallsResponse.v1", CallBody(c, transactionId)));
                    }
                    return;
                case "call.CreateRequest.v1":
                    var number = (string)details["remotePartyNumber"];
                    Print("MakeCall {0}", number);
                    if (string.IsNullOrEmpty(number))
                    {
                        Send(client, Error(transactionId, "400", "No number to call"));
                        return;
                    }
                    PlaceCall(number, transactionId);
                    return;
                case "call.DTMFRequest.v1":
                    Print("DTMF {0} on call {1}", (string)details["dtmfstring"], callId);
                    return;
                case "device.ActiveAudioDeviceRequest.v1":
                    Print("ActiveAudioDevice");
                    return;
                case "call.AcceptRequest.v1":
                case "call.TerminateRequest.v1":
                case "call.IgnoreRequest.v1":
                case "call.HoldRequest.v1":
                case "call.MuteRequest.v1":
                    break;
                default:
                    Print("{0} (not handled)", name);
                    return;
            }

            if (call == null)
            {
                Print("{0}: no call {1}", name, callId);
                Send(client, Error(transactionId, "404", "Call " + callId + " not found"));
                return;
            }

            switch (name)
            {
                case "call.AcceptRequest.v1":
                    Print("Accept call {0}", call.CallId);
                    call.State = "established";
                    break;
                case "call.TerminateRequest.v1":
                    Print("Terminate call {0}", call.CallId);
                    call.State = "ended";
                    break;
                case "call.IgnoreRequest.v1":
                    Print("Ignore call {0}", call.CallId);
                    call.State = "ignored";
                    break;
                case "call.HoldRequest.v1":
                    var held = Convert.ToBoolean((string)details["held"]);
                    Print("{0} call {1}", held ? "Hold" : "Resume", call.CallId);
                    call.State = held ? "held" : "established";
                    break;
                case "call.MuteRequest.v1":
                    call.Muted = Convert.ToBoolean((string)details["muted"]);
                    Print("Mute call {0} {1}", call.CallId, call.Muted ? "on" : "off");
                    break;
            }
            SendUpdated(call, transactionId);
        }

        /// <summary>
        /// Reports the call's state to every client; an ended or ignored call is then forgotten.
        /// </summary>
        private static void SendUpdated(Call call, string transactionId = "")
        {
            var message = Envelope("call.UpdatedEvent.v1", CallBody(call, transactionId));
            Clients.ToList().ForEach(c => Send(c, message));
            if (call.State == "ended" || call.State == "ignored")
            {
                Calls.Remove(call);
            }
        }

        private static JObject CallBody(Call call, string transactionId)
        {
            return new JObject
            {
                [Prefix + "Call.v1"] = new JObject
                {
                    ["callId"] = call.CallId,
                    ["remotePartyName"] = call.Name,
                    ["remotePartyNumber"] = call.Number,
                    ["callState"] = call.State,
                    ["muted"] = call.Muted.ToString(),
                },
                ["transactionId"] = transactionId,
            };
        }

        private static string Error(string transactionId, string code, string text)
        {
            return Envelope("Error.v1", new JObject
            {
                ["errorCode"] = code,
                ["errorMessage"] = text,
                ["displayMessage"] = text,
                ["transactionId"] = transactionId,
            });
        }

        private static string Envelope(string type, JObject body)
        {
            return new JObject { [Prefix + type] = body }.ToString(Formatting.None);
        }

        private static void Send(Stream client, string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message + "\0");
            try
            {
                client.Write(bytes, 0, bytes.Length);
                client.Flush();
                Print("sent: {0}", message);
            }
            catch (IOException ex)
            {
                Print("send failed: {0}", ex.Message);
            }
        }

        private static void Print(string format, params object[] args)
        {
            lock (Console.Out)
            {
                Console.WriteLine(format, args);
            }
        }
    }
}
