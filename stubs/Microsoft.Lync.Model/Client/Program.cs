// Stand-in for the running Lync / Skype for Business client (lync.exe): keeps the signed-in user's
// presence, phone endpoints and calls, serves them to the Lync SDK stand-in (Microsoft.Lync.Model)
// over a loopback TCP port, prints what is published and requested, and takes typed commands:
//
//   lync.exe [--port <n>] [--signed-in] [--work <uri>] [--home <uri>] [--audio-device <name>]
//   (port default: $LYNC_STANDIN_PORT or 5070)
//   stdin: signin | signout | presence Free|Busy|DoNotDisturb|Away | incoming [caller] | answer
//          | end | status | quit
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LyncClientStandIn
{
    internal static class Program
    {
        /// <summary>
        /// Lync's availability codes also include TemporarilyAway (12500) and Offline (18500),
        /// which this table lacks. Name therefore prints such values as plain numbers, and the
        /// presence command rejects those names.
        /// </summary>
        private static readonly Dictionary<string, int> Availabilities = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "None", 0 }, { "Free", 3500 }, { "FreeIdle", 5000 }, { "Busy", 6500 }, { "BusyIdle", 7500 },
            { "DoNotDisturb", 9500 }, { "Away", 15500 },
        };

        private static readonly object Gate = new object();
        private static readonly List<StreamWriter> Clients = new List<StreamWriter>();
        private static readonly List<string> Endpoints = new List<string>();
        private static string state = "SignedOut";
        private static int availability;
        private static string activity = string.Empty;
        private static string audioDevice = string.Empty;
        private static int lastCall;
        private static string call;
        private static string callState;

        private static int Main(string[] args)
        {
            var port = Environment.GetEnvironmentVariable("LYNC_STANDIN_PORT") is string p && p.Length > 0 ? int.Parse(p) : 5070;
            var signedIn = false;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--signed-in": signedIn = true; break;
                    case "--work": Endpoints.Add("UserWork\t" + args[++i] + "\tWork"); break;
                    case "--home": Endpoints.Add("UserHome\t" + args[++i] + "\tHome"); break;
                    case "--audio-device": audioDevice = args[++i]; break;
                    default:
                        Console.Error.WriteLine("usage: lync.exe [--port <n>] [--signed-in] [--work <uri>] [--home <uri>] [--audio-device <name>]");
                        return 2;
                }
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Say("lync stand-in listening on {0}", listener.LocalEndpoint);
            if (signedIn)
            {
                SignIn();
            }

            new Thread(() => Accept(listener)) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                if (words[0] == "quit")
                {
                    break;
                }

                lock (Gate)
                {
                    Command(words[0], words.Length > 1 ? words[1] : null);
                }
            }

            listener.Stop();
            return 0;
        }

        private static void Command(string command, string argument)
        {
            switch (command)
            {
                case "signin":
                    SignIn();
                    break;
                case "signout":
                    if (call != null)
                    {
                        EndCall("ended by sign-out");
                    }

                    SetState("SigningOut");
                    SetState("SignedOut");
                    break;
                case "presence":
                    if (argument == null || !Availabilities.ContainsKey(argument))
                    {
                        Say("usage: presence Free|Busy|DoNotDisturb|Away");
                        break;
                    }

                    SetPresence(Availabilities[argument], Name(Availabilities[argument]));
                    break;
                case "incoming":
                    // The real client can hold several conversations at once. This stub keeps a
                    // single call in the call and callState fields and refuses a second incoming
                    // call while one is open.
                    if (state != "SignedIn" || call != null)
                    {
                        Say("an incoming call needs a signed-in client without a call");
                        break;
                    }

                    call = (++lastCall).ToString();
                    Say("call {0}: incoming from {1}", call, argument ?? "sip:caller@example.invalid");
                    Broadcast("conversation", call, "Active");
                    SetCallState("Notified");
                    break;
                case "answer":
                    if (callState == "Notified")
                    {
                        SetCallState("Connecting");
                        SetCallState("Connected");
                    }

                    break;
                case "end":
                    if (call != null)
                    {
                        EndCall("ended");
                    }

                    break;
                case "status":
                    Say("{0}, presence {1} ({2}), call {3}", state, Name(availability), activity, call == null ? "none" : call + " " + callState);
                    break;
                default:
                    Say("commands: signin | signout | presence Free|Busy|DoNotDisturb|Away | incoming [caller] | answer | end | status | quit");
                    break;
            }
        }

        /// <summary>
        /// A request of the SDK: "&lt;id&gt;\tpublish\tAvailability=&lt;n&gt;\tActivityId=&lt;token&gt;",
        /// "&lt;id&gt;\thold|retrieve\t&lt;call&gt;" or "&lt;id&gt;\ttransfer\t&lt;call&gt;\t&lt;uri&gt;".
        /// </summary>
        private static string Request(string[] request)
        {
            if (state != "SignedIn")
            {
                return "not signed in";
            }

            if (request[1] == "publish")
            {
                var fields = request.Skip(2).Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => f[1]);
                var newAvailability = fields.TryGetValue("Availability", out var a) ? int.Parse(a) : availability;
                fields.TryGetValue("ActivityId", out var activityId);
                Say("published availability {0}, activity '{1}'", Name(newAvailability), activityId);
                SetPresence(newAvailability, activityId == "on-the-phone" ? "In a call" : string.IsNullOrEmpty(activityId) ? Name(newAvailability) : activityId);
                return null;
            }

            if (request.Length < 3 || request[2] != call)
            {
                return "no such call";
            }

            switch (request[1])
            {
                case "hold":
                    Say("call {0}: put on hold", call);
                    SetCallState("OnHold");
                    return null;
                case "retrieve":
                    Say("call {0}: retrieved", call);
                    SetCallState("Connected");
                    return null;
                // In the real client a transfer can fail or be declined. Here any target is
                // accepted without a check, and the call goes through Transferring straight to
                // Disconnected.
                case "transfer":
                    Say("call {0}: transferring to {1}", call, request[3]);
                    SetCallState("Transferring");
                    EndCall("transferred to " + request[3]);
                    return null;
                default:
                    return "unknown request " + request[1];
            }
        }

        /// <summary>
        /// Sign-in here needs no account or server and cannot fail. It goes through SigningIn to
        /// SignedIn at once and always publishes Free; the real client can fail to sign in.
        /// </summary>
        private static void SignIn()
        {
            SetState("SigningIn");
            SetPresence(Availabilities["Free"], "Available");
            SetState("SignedIn");
        }

        private static void SetState(string newState)
        {
            state = newState;
            Say("client {0}", state);
            Broadcast("state", state);
        }

        private static void SetPresence(int newAvailability, string newActivity)
        {
            availability = newAvailability;
            activity = newActivity;
            Say("presence {0} ({1})", Name(availability), activity);
            Broadcast("self", availability, activity);
        }

        private static void SetCallState(string newState)
        {
            callState = newState;
            Say("call {0}: {1}", call, callState);
            Broadcast("modality", call, callState);
        }

        private static void EndCall(string how)
        {
            SetCallState("Disconnected");
            Broadcast("conversation", call, "Terminated");
            Say("call {0}: {1}", call, how);
            call = null;
            callState = null;
        }

        private static string Name(int value)
        {
            return Availabilities.FirstOrDefault(a => a.Value == value).Key ?? value.ToString();
        }

        private static void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient connection;
                try
                {
                    connection = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                new Thread(() => Serve(connection)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Sends an SDK client the current state, then answers its requests until it goes away.
        /// </summary>
        private static void Serve(TcpClient connection)
        {
            var stream = connection.GetStream();
            var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            var reader = new StreamReader(stream, Encoding.UTF8);
            lock (Gate)
            {
                Say("SDK client connected");
                writer.WriteLine("state\t" + state);
                writer.WriteLine("self\t" + availability + "\t" + activity);
                Endpoints.ForEach(e => writer.WriteLine("endpoint\t" + e));
                writer.WriteLine("audiodevice\t" + audioDevice);
                if (call != null)
                {
                    writer.WriteLine("conversation\t" + call + "\tActive");
                    writer.WriteLine("modality\t" + call + "\t" + callState);
                }

                writer.WriteLine("ready");
                Clients.Add(writer);
            }

            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var request = line.Split('\t');
                    lock (Gate)
                    {
                        var error = Request(request);
                        writer.WriteLine(error == null ? "done\t" + request[0] : "fail\t" + request[0] + "\t" + error);
                    }
                }
            }
            catch (IOException)
            {
            }

            lock (Gate)
            {
                Clients.Remove(writer);
                Say("SDK client disconnected");
            }

            connection.Close();
        }

        private static void Broadcast(params object[] fields)
        {
            var line = string.Join("\t", fields);
            foreach (var client in Clients.ToList())
            {
                try
                {
                    client.WriteLine(line);
                }
                catch (IOException)
                {
                    Clients.Remove(client);
                }
            }
        }

        private static void Say(string format, params object[] args)
        {
            Console.WriteLine("{0:HH:mm:ss.fff} {1}", DateTime.Now, string.Format(format, args));
        }
    }
}
