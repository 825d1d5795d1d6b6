/*
 * Firmware version details split out of the device's version string.
 */
using System;

namespace CytaDor.DeviceApis.PanaCast
{
    public class PanaCastVersion
    {
        public PanaCastVersion(Version version, string type, bool microphoneDisabled)
        {
            FirmwareVersion = version;
            Type = type;
            MicrophoneDisabled = microphoneDisabled;
        }

        public Version FirmwareVersion { get; }
        public string Type { get; }
        public bool MicrophoneDisabled { get; }

        /// <summary>
        /// Fixed layout: the first character is the type, a second character of '1' means the
        /// microphone is disabled, the third character is skipped, and the rest is parsed by
        /// Version.Parse. For example, "X1-1.2.3" gives type "X", microphone disabled and version
        /// 1.2.3. Strings that are too short or have a non-version tail throw.
        /// </summary>
        internal static PanaCastVersion Parse(string panaCastVersion)
        {
            string type = panaCastVersion.Substring(0, 1);
            bool mute = (panaCastVersion[1] == '1');
            return new PanaCastVersion(Version.Parse(panaCastVersion.Substring(3)), type, mute);
        }
    }
}
