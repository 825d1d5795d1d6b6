// Stand-in for the MeltaFen Bria softphone as 003 (PrineFen) reaches it: Bria's desktop API request
// protocol ("GET /<request>" with headers and an XML body; replies "HTTP/1.1 200 OK" with
// <status type="...">, events "POST /statusChange" with <event type="..."/>), served on a local
// ws:// endpoint. Like an installed branded softphone, it writes the integration override
// HKCU\Software\Fenlario\Integration\TypeC (Name, Url, Pipe; Mono keeps the registry under
// ~/.mono/registry) so that 003 connects here and never to the fixed host.
//
//   mono BriaApi.exe [--port <n>] [--headset <audio device name>]
//
// It prints every message it receives and takes typed commands:
//   incoming <number> [display name]   a call comes in (ringing)
//   end [call id]                      the remote party ends the call (default: the first call)
//   list                               prints the calls
//   quit
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace BriaApi
{
    internal static class Program
    {
        private const string OverrideKey = @"Software\Fenlario\Integration\TypeC";
        private const string ProductName = "Bria stand-in";
        private const string XmlDeclaration = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n";

        private static readonly object StateLock = new object();
        private static readonly List<Call> Calls = new List<Call>();
        private static WebSocketServer server;
        private static string headsetAudioName = "Fenlario Test Headset";
        private static bool microphoneMuted;
        private static int nextCallId = 1;

        private static int Main(string[] args)
        {
            int port = 9102;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--headset":
                        headsetAudioName = args[i + 1];
                        break;
                    default:
                        Console.Error.WriteLine("usage: BriaApi.exe [--port <n>] [--headset <audio device name>]");
                        return 2;
                }
            }

            server = new WebSocketServer(port);
            server.MessageReceived += OnMessage;
            server.Start();

            string url = "ws://127.0.0.1:" + server.Port + "/meltafen/socketapi/v1";
            using (var key = Registry.CurrentUser.CreateSubKey(OverrideKey))
            {
                key.SetValue("Name", ProductName);
                key.SetValue("Url", url);
                key.SetValue("Pipe", "apipipe");
            }

            Console.WriteLine("listening on " + url + " (HKCU\\" + OverrideKey + " points here)");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                switch (words[0])
                {
                    case "incoming":
                        if (words.Length < 2)
                        {
                            Console.WriteLine("usage: incoming <number> [display name]");
                            break;
                        }

                        Incoming(words[1], words.Length > 2 ? words[2] : words[1]);
                        break;
                    case "end":
                        RemoteEnd(words.Length > 1 ? words[1] : null);
                        break;
                    case "list":
                        lock (StateLock)
                        {
                            Calls.ForEach(c => Console.WriteLine(c));
                            Console.WriteLine("{0} call(s), microphone {1}", Calls.Count, microphoneMuted ? "muted" : "not muted");
                        }
                        break;
                    case "quit":
                        return 0;
                    default:
                        Console.WriteLine("commands: incoming <number> [name] | end [call id] | list | quit");
                        break;
                }
            }

            return 0;
        }

        private static void Incoming(string number, string displayName)
        {
            Call call;
            lock (StateLock)
            {
                call = new Call((nextCallId++).ToString(), number, displayName, "ringing");
                Calls.Add(call);
            }

            Console.WriteLine("incoming call " + call);
            SendEvent("call");
        }

        private static void RemoteEnd(string callId)
        {
            Call call;
            lock (StateLock)
            {
                call = callId == null ? Calls.FirstOrDefault() : Calls.FirstOrDefault(c => c.Id == callId);
                if (call != null)
                {
                    Calls.Remove(call);
                }
            }

            if (call == null)
            {
                Console.WriteLine("no such call");
                return;
            }

            Console.WriteLine("remote party ended call " + call.Id);
            SendEvent("call");
        }

        private static void OnMessage(WebSocketServer.Connection connection, string message)
        {
            Console.WriteLine("<<< " + message.Replace("\r\n", "\n").Replace("\n", "\n    "));

            var headerEnd = message.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var header = headerEnd >= 0 ? message.Substring(0, headerEnd) : message;
            var body = headerEnd >= 0 ? message.Substring(headerEnd + 4) : null;
            var lines = header.Split(new[] { "\r\n" }, StringSplitOptions.None);
            var start = lines[0].Split(' ');
            var transactionId = lines.Where(l => l.StartsWith("Transaction-ID:", StringComparison.OrdinalIgnoreCase))
                .Select(l => l.Substring("Transaction-ID:".Length).Trim()).FirstOrDefault() ?? "0";

            XmlDocument xml = null;
            if (!string.IsNullOrEmpty(body))
            {
                xml = new XmlDocument();
                xml.LoadXml(body);
            }

            if (start.Length < 2 || start[0] != "GET")
            {
                Reply(connection, transactionId, 400, "Bad Request", null);
                return;
            }

            switch (start[1])
            {
                case "/status":
                    var content = Status(Text(xml, "type"));
                    if (content == null)
                        Reply(connection, transactionId, 400, "Bad Request", null);
                    else
                        Reply(connection, transactionId, 200, "OK", content);
                    break;
                case "/answer":
                    ChangeCall(connection, transactionId, Text(xml, "callId"), c => c.State = "connected");
                    break;
                case "/hold":
                    ChangeCall(connection, transactionId, Text(xml, "callId"), c => c.Hold = "localHold");
                    break;
                case "/resume":
                    ChangeCall(connection, transactionId, Text(xml, "callId"), c => c.Hold = "offHold");
                    break;
                case "/endCall":
                    ChangeCall(connection, transactionId, Text(xml, "callId"), c =>
                    {
                        lock (StateLock)
                        {
                            Calls.Remove(c);
                        }
                    });
                    break;
                case "/call":
                    Call dialed;
                    lock (StateLock)
                    {
                        dialed = new Call((nextCallId++).ToString(), Text(xml, "number"), string.Empty, "connecting");
                        Calls.Add(dialed);
                    }

                    Console.WriteLine("dialing " + dialed);
                    Reply(connection, transactionId, 200, "OK", null);
                    SendEvent("call");
                    break;
                case "/audioProperties":
                    var mute = Text(xml, "mute");
                    Reply(connection, transactionId, 200, "OK", null);
                    if (mute != null)
                    {
                        microphoneMuted = mute == "enabled";
                        Console.WriteLine("microphone " + (microphoneMuted ? "muted" : "unmuted"));
                        SendEvent("audioProperties");
                    }
                    break;
                // The digit is only printed, and no tone goes into any call, unlike the real
                // softphone, which sends the tone on the call in progress.
                case "/dtmf":
                    var tone = xml?.GetElementsByTagName("tone").OfType<XmlElement>().FirstOrDefault();
                    Console.WriteLine("DTMF " + tone?.GetAttribute("digit"));
                    Reply(connection, transactionId, 200, "OK", null);
                    break;
                // Only printed: the stub has no window to raise, unlike the real softphone, which
                // brings its window to the front.
                case "/bringToFront":
                    Console.WriteLine("brought to front");
                    Reply(connection, transactionId, 200, "OK", null);
                    break;
                default:
                    Reply(connection, transactionId, 400, "Bad Request", null);
                    break;
            }
        }

        /// <summary>
        /// Applies the change to the call the request names, replies, and announces the new call
        /// state; an unknown call id gets an error reply.
        /// </summary>
        private static void ChangeCall(WebSocketServer.Connection connection, string transactionId, string callId, Action<Call> change)
        {
            Call call;
            lock (StateLock)
            {
                call = Calls.FirstOrDefault(c => c.Id == callId);
                if (call != null)
                {
                    change(call);
                }
            }

            if (call == null)
            {
                Reply(connection, transactionId, 404, "Call Not Found", null);
                return;
            }

            Console.WriteLine("call now " + (Calls.Contains(call) ? call.ToString() : "ended: " + call.Id));
            Reply(connection, transactionId, 200, "OK", null);
            SendEvent("call");
        }

        private static string Status(string type)
        {
            var content = new StringBuilder(XmlDeclaration);
            content.Append("<status type=\"").Append(type).Append("\">\r\n");
            switch (type)
            {
                case "call":
                    lock (StateLock)
                    {
                        foreach (var call in Calls)
                        {
                            content.Append(" <call>\r\n")
                                .Append("  <id>").Append(call.Id).Append("</id>\r\n")
                                .Append("  <holdStatus>").Append(call.Hold).Append("</holdStatus>\r\n")
                                .Append("  <participants>\r\n   <participant>\r\n")
                                .Append("    <number>").Append(Escape(call.Number)).Append("</number>\r\n")
                                .Append("    <displayName>").Append(Escape(call.DisplayName)).Append("</displayName>\r\n")
                                .Append("    <state>").Append(call.State).Append("</state>\r\n")
                                .Append("    <timeInitiated>").Append(call.TimeInitiated).Append("</timeInitiated>\r\n")
                                .Append("   </participant>\r\n  </participants>\r\n </call>\r\n");
                        }
                    }
                    break;
                case "audioProperties":
                    // The stub always reports the speaker mute and the speaker as disabled and
                    // both volumes as 50, unlike the real softphone, whose reply reflects its
                    // current audio settings; only the microphone mute follows the requests.
                    content.Append(" <mute>").Append(microphoneMuted ? "enabled" : "disabled").Append("</mute>\r\n")
                        .Append(" <speakerMute>disabled</speakerMute>\r\n")
                        .Append(" <speaker>disabled</speaker>\r\n")
                        .Append(" <volume type=\"speaker\">50</volume>\r\n")
                        .Append(" <volume type=\"microphone\">50</volume>\r\n");
                    break;
                case "callOptions":
                    content.Append(" <anonymous>disabled</anonymous>\r\n")
                        .Append(" <lettersToNumbers>disabled</lettersToNumbers>\r\n")
                        .Append(" <autoAnswer>disabled</autoAnswer>\r\n");
                    break;
                case "systemInformation":
                    content.Append(" <systemProductName>").Append(ProductName).Append("</systemProductName>\r\n");
                    break;
                case "audioDevices":
                    // The answer to an audioDevices request is the device configuration.
                    content.Clear().Append(XmlDeclaration).Append("<status type=\"deviceConfiguration\">\r\n")
                        .Append(" <device>\r\n  <name>Headset Microphone (").Append(Escape(headsetAudioName)).Append(")</name>\r\n")
                        .Append("  <type>input</type>\r\n  <selected mode=\"headset\"/>\r\n </device>\r\n")
                        .Append(" <device>\r\n  <name>Headset Earphone (").Append(Escape(headsetAudioName)).Append(")</name>\r\n")
                        .Append("  <type>output</type>\r\n  <selected mode=\"headset\"/>\r\n  <selected mode=\"ringOn\"/>\r\n </device>\r\n");
                    break;
                default:
                    return null;
            }

            return content.Append("</status>").ToString();
        }

        private static void Reply(WebSocketServer.Connection connection, string transactionId, int code, string reason, string content)
        {
            var message = "HTTP/1.1 " + code + " " + reason + "\r\nTransaction-ID: " + transactionId +
                          "\r\nContent-Type: application/xml\r\nContent-Length: " + (content?.Length ?? 0) +
                          (content != null ? "\r\n\r\n" + content : string.Empty);
            Console.WriteLine(">>> HTTP/1.1 " + code + " " + reason + " (Transaction-ID " + transactionId + ")");
            connection.Send(message);
        }

        private static void SendEvent(string type)
        {
            var content = XmlDeclaration + "<event type=\"" + type + "\"/>";
            Console.WriteLine(">>> POST /statusChange " + type);
            server.Broadcast("POST /statusChange\r\nUser-Agent: " + ProductName + "\r\nContent-Type: application/xml\r\nContent-Length: " +
                             content.Length + "\r\n\r\n" + content);
        }

        private static string Text(XmlDocument xml, string element)
        {
            return xml?.GetElementsByTagName(element).OfType<XmlElement>().FirstOrDefault()?.InnerText;
        }

        private static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? string.Empty);
        }

        private sealed class Call
        {
            public Call(string id, string number, string displayName, string state)
            {
                Id = id;
                Number = number;
                DisplayName = displayName;
                State = state;
                Hold = "offHold";
                TimeInitiated = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }

            public string Id { get; }
            public string Number { get; }
            public string DisplayName { get; }
            public string State { get; set; }
            public string Hold { get; set; }
            public long TimeInitiated { get; }

            public override string ToString() => $"{Id}: {Number} '{DisplayName}' {State} {Hold}";
        }
    }
}
