using System;
using System.Collections;
using System.Linq;
using System.Xml;

namespace PrineFen.Integration.BriaSDK
{
    /// <summary>
    /// Parses one message from the Bria API into its kind, headers and content. Messages are
    /// HTTP-like: a start line, headers, a blank line and an XML body. A response starts with
    /// "HTTP/1.1 200 OK" and carries &lt;status type="..."&gt;; an event is "POST /statusChange"
    /// carrying &lt;event type="..."/&gt;; any other HTTP status code is an error.
    /// </summary>
    public class BriaMessageParser
    {
        public enum ApiMessageType
        {
            Unknown,
            Response,
            Event,
            Error
        }

        public enum ApiEventType
        {
            Unknown,
            StatusChange
        }

        /// <summary>
        /// The type attribute of a status or event; the wire names are those of
        /// BriaAPIWrapper.StatusTypes, which the requests send.
        /// </summary>
        public enum ApiStatusType
        {
            Unknown,
            PhoneStatus,
            CallStatus,
            CallHistoryStatus,
            MissedCallStatus,
            VoiceMailStatus,
            AudioPropertiesStatus,
            CallOptionsStatus,
            SystemSettingsStatus,
            SystemInformationStatus,
            /// <summary>
            /// The reply to a status request for audioDevices: the list of audio devices.
            /// </summary>
            DeviceConfiguration,
            /// <summary>
            /// A change of the audio devices, announced by an event.
            /// </summary>
            AudioDevices
        }

        private const string HeaderEnd = "\r\n\r\n";
        private const string LineEnd = "\r\n";

        private readonly string message;

        public BriaMessageParser(string message)
        {
            this.message = message;
            MessageType = ApiMessageType.Unknown;
            EventType = ApiEventType.Unknown;
            StatusType = ApiStatusType.Unknown;
        }

        public ApiMessageType MessageType { get; private set; }

        public ApiEventType EventType { get; private set; }

        public ApiStatusType StatusType { get; private set; }

        public string TransactionID { get; private set; }

        public int ContentLength { get; private set; }

        /// <summary>
        /// The body after the blank line; null when the message has none.
        /// </summary>
        public string Content { get; private set; }

        /// <summary>
        /// A response's content: a Hashtable of the status fields, or for list statuses (call,
        /// voiceMail, callHistory, deviceConfiguration) an ArrayList with one Hashtable per entry.
        /// Fields are strings; nested lists (a call's participants) are ArrayLists of Hashtables,
        /// and fields that come once per type attribute (volume) are Hashtables keyed by the type.
        /// </summary>
        public object Data { get; private set; }

        public int ErrorCode { get; private set; }

        public string ErrorText { get; private set; }

        public void ParseMessage()
        {
            int headerEnd = message.IndexOf(HeaderEnd, StringComparison.Ordinal);
            string header = headerEnd >= 0 ? message.Substring(0, headerEnd) : message;
            Content = headerEnd >= 0 ? message.Substring(headerEnd + HeaderEnd.Length) : null;

            string[] lines = header.Split(new[] { LineEnd }, StringSplitOptions.None);
            ParseStartLine(lines[0]);

            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon < 0)
                    continue;

                string name = lines[i].Substring(0, colon).Trim();
                string value = lines[i].Substring(colon + 1).Trim();
                if (string.Equals(name, "Transaction-ID", StringComparison.OrdinalIgnoreCase))
                    TransactionID = value;
                else if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
                    ContentLength = int.Parse(value);
            }

            if (!string.IsNullOrEmpty(Content) && ContentLength > 0)
                ParseContent();
        }

        /// <summary>
        /// "HTTP/1.1 &lt;code&gt; &lt;reason&gt;" for responses and errors, "POST /&lt;event&gt;" for events.
        /// </summary>
        private void ParseStartLine(string startLine)
        {
            string[] parts = startLine.Split(new[] { ' ' }, 3);

            if (parts[0].StartsWith("HTTP/", StringComparison.Ordinal) && parts.Length >= 2)
            {
                int code = int.Parse(parts[1]);
                if (code >= 200 && code < 300)
                {
                    MessageType = ApiMessageType.Response;
                }
                else
                {
                    MessageType = ApiMessageType.Error;
                    ErrorCode = code;
                    ErrorText = parts.Length > 2 ? parts[2] : string.Empty;
                }
            }
            else if (parts[0] == "POST" && parts.Length >= 2)
            {
                MessageType = ApiMessageType.Event;
                EventType = parts[1] == "/statusChange" ? ApiEventType.StatusChange : ApiEventType.Unknown;
            }
        }

        private void ParseContent()
        {
            var document = new XmlDocument();
            document.LoadXml(Content);
            XmlElement root = document.DocumentElement;

            StatusType = ToStatusType(root.GetAttribute("type"));

            if (MessageType == ApiMessageType.Response)
                Data = ToData(StatusType, root);
            else if (MessageType == ApiMessageType.Error)
                ErrorText = string.IsNullOrEmpty(root.InnerText) ? ErrorText : root.InnerText;
        }

        private static ApiStatusType ToStatusType(string type)
        {
            switch (type)
            {
                case "phone":
                    return ApiStatusType.PhoneStatus;
                case "call":
                    return ApiStatusType.CallStatus;
                case "callHistory":
                    return ApiStatusType.CallHistoryStatus;
                case "missedCall":
                    return ApiStatusType.MissedCallStatus;
                case "voiceMail":
                    return ApiStatusType.VoiceMailStatus;
                case "audioProperties":
                    return ApiStatusType.AudioPropertiesStatus;
                case "callOptions":
                    return ApiStatusType.CallOptionsStatus;
                case "systemSettings":
                    return ApiStatusType.SystemSettingsStatus;
                case "systemInformation":
                    return ApiStatusType.SystemInformationStatus;
                case "deviceConfiguration":
                    return ApiStatusType.DeviceConfiguration;
                case "audioDevices":
                    return ApiStatusType.AudioDevices;
            }

            return ApiStatusType.Unknown;
        }

        private static object ToData(ApiStatusType statusType, XmlElement status)
        {
            switch (statusType)
            {
                case ApiStatusType.CallStatus:
                case ApiStatusType.VoiceMailStatus:
                case ApiStatusType.CallHistoryStatus:
                    return ToArrayList(status);
                case ApiStatusType.DeviceConfiguration:
                    return ToDeviceList(status);
                default:
                    return ToHashtable(status);
            }
        }

        private static ArrayList ToArrayList(XmlElement list)
        {
            var entries = new ArrayList();
            foreach (XmlElement entry in list.ChildNodes.OfType<XmlElement>())
                entries.Add(ToHashtable(entry));
            return entries;
        }

        private static Hashtable ToHashtable(XmlElement element)
        {
            var table = new Hashtable();
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                if (child.ChildNodes.OfType<XmlElement>().Any())
                {
                    table[child.Name] = ToArrayList(child);
                }
                else if (child.HasAttribute("type"))
                {
                    // <volume type="speaker">50</volume> becomes table["volume"]["speaker"] = "50".
                    var typed = table[child.Name] as Hashtable ?? new Hashtable();
                    typed[child.GetAttribute("type")] = child.InnerText;
                    table[child.Name] = typed;
                }
                else
                {
                    table[child.Name] = child.InnerText;
                }
            }
            return table;
        }

        /// <summary>
        /// One entry per device and mode it is selected for (&lt;selected mode="headset"/&gt;),
        /// with the mode under "selected Mode"; a device selected for no mode gives one entry
        /// without that key.
        /// </summary>
        private static ArrayList ToDeviceList(XmlElement status)
        {
            var entries = new ArrayList();
            foreach (XmlElement device in status.ChildNodes.OfType<XmlElement>())
            {
                var selectedModes = device.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "selected").ToList();
                if (selectedModes.Count == 0)
                {
                    entries.Add(ToHashtable(device));
                    continue;
                }

                foreach (XmlElement selected in selectedModes)
                {
                    Hashtable entry = ToHashtable(device);
                    entry.Remove("selected");
                    entry["selected Mode"] = selected.GetAttribute("mode");
                    entries.Add(entry);
                }
            }
            return entries;
        }
    }
}
