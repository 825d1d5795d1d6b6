/*
 * A closed set of update mode command types, each identified by the string code used in device
 * info XML. The constructor is private, so the four static fields are the only instances. Parse
 * returns those same instances, so comparing by reference is enough.
 */
namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    public class UpdateModeCommandType
    {
        public static readonly UpdateModeCommandType None = new UpdateModeCommandType("none");
        public static readonly UpdateModeCommandType GnpEvent = new UpdateModeCommandType("gnp_event");
        public static readonly UpdateModeCommandType GnpWrite = new UpdateModeCommandType("gnp_write");
        public static readonly UpdateModeCommandType HidFeature = new UpdateModeCommandType("hid_feature");

        /// <summary>
        /// Must stay after the fields above: static initializers run in textual order, and placed
        /// earlier it would hold nulls.
        /// </summary>
        public static readonly UpdateModeCommandType[] Values =
        {
            None,
            GnpEvent,
            GnpWrite,
            HidFeature
        };

        private UpdateModeCommandType(string code)
        {
            Code = code;
        }

        public static UpdateModeCommandType Parse(string value)
        {
            // Matching is exact and case-sensitive, so "None" or " none" throw, and a null value
            // falls to default.
            switch (value)
            {
                case "none":
                    return None;
                case "gnp_event":
                    return GnpEvent;
                case "gnp_write":
                    return GnpWrite;
                case "hid_feature":
                    return HidFeature;
                default:
                    throw new DeviceInfoFormatException($"Unknown Update Mode Command Type: '{value}'");
            }
        }

        public string Code { get; }
    }
}
