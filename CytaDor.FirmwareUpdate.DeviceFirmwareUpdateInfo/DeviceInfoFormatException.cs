/*
 * Signals malformed device info, either broken XML or bad content such as a missing attribute or a
 * non-numeric value; XmlException is set only when an XML parse error is the cause.
 */
using System;
using System.Xml;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    public class DeviceInfoFormatException : Exception
    {
        /// <summary>
        /// Keeps the parser's message in the text and its exception as the inner one.
        /// </summary>
        internal static DeviceInfoFormatException InvalidXml(XmlException ex)
        {
            return new DeviceInfoFormatException("The structure of the device info XML is invalid: " + ex.Message, ex);
        }

        public DeviceInfoFormatException(string message) : base(message)
        {
        }

        public DeviceInfoFormatException(string message, XmlException xmlException) : base(message, xmlException)
        {
            XmlException = xmlException;
        }

        public XmlException XmlException { get; }
    }
}
