namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// VIDEO Subcommands.
    /// </summary>
    public class VIDEOSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so the static fields are the only VIDEO subcommands, each
        /// bound to Command.VIDEO. Ids are not contiguous: 0x07, 0x2B to 0x2F and 0x39 to 0x3F are
        /// not defined here. Adding an entry needs an id not already listed. Most settings come as
        /// a value and a matching *_LIM entry at the next id, for example BRIGHTNESS 0x03 and
        /// BRIGHTNESS_LIM 0x04. PAN_TILT_* and ZOOM_* have absolute, relative and limit entries.
        /// The absolute entries accept Write, while their limits and the relative limits list only
        /// Read and Reply. The relative moves themselves list Write alone. Entries listing Event
        /// (BOOTSTATE, MODE, CAMERA_STATUS, PEOPLE_COUNT, PTZ_PRESET, PTZ_DEFAULT,
        /// IMAGE_CONTROL_DEFAULT, VIDEO_DEBUG) may also arrive unrequested. The order of packet
        /// kinds differs between entries, for example MODE lists Write first.
        /// </summary>
        private VIDEOSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// The BACKLIGHT subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand BACKLIGHT = new VIDEOSubcommand(Command.VIDEO, 0x00, "BACKLIGHT", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The BACKLIGHT LIM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand BACKLIGHT_LIM = new VIDEOSubcommand(Command.VIDEO, 0x01, "BACKLIGHT_LIM", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The BOOTSTATE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand BOOTSTATE = new VIDEOSubcommand(Command.VIDEO, 0x02, "BOOTSTATE", new[] { PacketType.Read, PacketType.Reply, PacketType.Event });

        /// <summary>
        /// The BRIGHTNESS subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand BRIGHTNESS = new VIDEOSubcommand(Command.VIDEO, 0x03, "BRIGHTNESS", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The BRIGHTNESS LIM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand BRIGHTNESS_LIM = new VIDEOSubcommand(Command.VIDEO, 0x04, "BRIGHTNESS_LIM", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The CONTRAST subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand CONTRAST = new VIDEOSubcommand(Command.VIDEO, 0x05, "CONTRAST", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The CONTRAST LIM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand CONTRAST_LIM = new VIDEOSubcommand(Command.VIDEO, 0x06, "CONTRAST_LIM", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The GAIN subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand GAIN = new VIDEOSubcommand(Command.VIDEO, 0x08, "GAIN", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The GAIN LIM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand GAIN_LIM = new VIDEOSubcommand(Command.VIDEO, 0x09, "GAIN_LIM", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The HDR subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand HDR = new VIDEOSubcommand(Command.VIDEO, 0x0A, "HDR", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The MODE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand MODE = new VIDEOSubcommand(Command.VIDEO, 0x0B, "MODE", new[] { PacketType.Write, PacketType.Event, PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The PAN TILT ABSOLUTE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand PAN_TILT_ABSOLUTE = new VIDEOSubcommand(Command.VIDEO, 0x0C, "PAN_TILT_ABSOLUTE", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The PAN TILT ABSOLUTE LIM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand PAN_TILT_ABSOLUTE_LIM = new VIDEOSubcommand(Command.VIDEO, 0x0D, "PAN_TILT_ABSOLUTE_LIM", new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The PAN TILT RELATIVE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand PAN_TILT_RELATIVE = new VIDEOSubcommand(Command.VIDEO, 0x0E, "PAN_TILT_RELATIVE", new[] { PacketType.Write });

        /// <summary>
        /// The PAN TILT RELATIVE LIM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand PAN_TILT_RELATIVE_LIM = new VIDEOSubcommand(Command.VIDEO, 0x0F, "PAN_TILT_RELATIVE_LIM", new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The ROOM DEFAULT subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand ROOM_DEFAULT = new VIDEOSubcommand(Command.VIDEO, 0x10, "ROOM_DEFAULT", new PacketType[1]);

        /// <summary>
        /// The SATURATION subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand SATURATION = new VIDEOSubcommand(Command.VIDEO, 0x11, "SATURATION", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The SATURATION LIM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand SATURATION_LIM = new VIDEOSubcommand(Command.VIDEO, 0x12, "SATURATION_LIM", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The SHARPNESS subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand SHARPNESS = new VIDEOSubcommand(Command.VIDEO, 0x13, "SHARPNESS", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The SHARPNESS LIM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand SHARPNESS_LIM = new VIDEOSubcommand(Command.VIDEO, 0x14, "SHARPNESS_LIM", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The TRANSITION STYLE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand TRANSITION_STYLE = new VIDEOSubcommand(Command.VIDEO, 0x15, "TRANSITION_STYLE", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The WHITE BALANCE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand WHITE_BALANCE = new VIDEOSubcommand(Command.VIDEO, 0x16, "WHITE_BALANCE", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The WHITE BALANCE LIM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand WHITE_BALANCE_LIM = new VIDEOSubcommand(Command.VIDEO, 0x17, "WHITE_BALANCE_LIM", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The WHITEBOARD ZOOM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand WHITEBOARD_ZOOM = new VIDEOSubcommand(Command.VIDEO, 0x18, "WHITEBOARD_ZOOM", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The ZOOM ABSOLUTE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand ZOOM_ABSOLUTE = new VIDEOSubcommand(Command.VIDEO, 0x19, "ZOOM_ABSOLUTE", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The ZOOM ABSOLUTE LIM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand ZOOM_ABSOLUTE_LIM = new VIDEOSubcommand(Command.VIDEO, 0x1A, "ZOOM_ABSOLUTE_LIM", new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The ZOOM RELATIVE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand ZOOM_RELATIVE = new VIDEOSubcommand(Command.VIDEO, 0x1B, "ZOOM_RELATIVE", new[] { PacketType.Write });

        /// <summary>
        /// The ZOOM RELATIVE LIM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand ZOOM_RELATIVE_LIM = new VIDEOSubcommand(Command.VIDEO, 0x1C, "ZOOM_RELATIVE_LIM", new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The CAMERA STATUS subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand CAMERA_STATUS = new VIDEOSubcommand(Command.VIDEO, 0x1D, "CAMERA_STATUS", new[] { PacketType.Event, PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The PEOPLE COUNT subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand PEOPLE_COUNT = new VIDEOSubcommand(Command.VIDEO, 0x1E, "PEOPLE_COUNT", new[] { PacketType.Read, PacketType.Reply, PacketType.Event });

        /// <summary>
        /// The START STOP PEOPLE COUNT EVENT subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand START_STOP_PEOPLE_COUNT_EVENT = new VIDEOSubcommand(Command.VIDEO, 0x1F, "START_STOP_PEOPLE_COUNT_EVENT", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The PTZ PRESET subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand PTZ_PRESET = new VIDEOSubcommand(Command.VIDEO, 0x20, "PTZ_PRESET", new[] { PacketType.Event, PacketType.Write });

        /// <summary>
        /// The INTELLIGENT ZOOM LATENCY subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand INTELLIGENT_ZOOM_LATENCY = new VIDEOSubcommand(Command.VIDEO, 0x21, "INTELLIGENT_ZOOM_LATENCY", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The NEXT INTELLIGENT ZOOM subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand NEXT_INTELLIGENT_ZOOM = new VIDEOSubcommand(Command.VIDEO, 0x22, "NEXT_INTELLIGENT_ZOOM", new PacketType[1]);

        /// <summary>
        /// The NEXT WHITEBOARD subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand NEXT_WHITEBOARD = new VIDEOSubcommand(Command.VIDEO, 0x23, "NEXT_WHITEBOARD", new PacketType[1]);

        /// <summary>
        /// The WHITEBOARD DETECT subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand WHITEBOARD_DETECT = new VIDEOSubcommand(Command.VIDEO, 0x24, "WHITEBOARD_DETECT", new PacketType[1]);

        /// <summary>
        /// The PIP MODE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand PIP_MODE = new VIDEOSubcommand(Command.VIDEO, 0x25, "PIP_MODE", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The PTZ DEFAULT subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand PTZ_DEFAULT = new VIDEOSubcommand(Command.VIDEO, 0x26, "PTZ_DEFAULT", new[] { PacketType.Event, PacketType.Write });

        /// <summary>
        /// The IMAGE CONTROL DEFAULT subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand IMAGE_CONTROL_DEFAULT = new VIDEOSubcommand(Command.VIDEO, 0x27, "IMAGE_CONTROL_DEFAULT", new[] { PacketType.Event, PacketType.Write });

        /// <summary>
        /// The DEBUG COUNTERS subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand DEBUG_COUNTERS = new VIDEOSubcommand(Command.VIDEO, 0x28, "DEBUG_COUNTERS", new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The CONNECTION STATE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand CONNECTION_STATE = new VIDEOSubcommand(Command.VIDEO, 0x29, "CONNECTION_STATE", new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The SENSOR MODE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand SENSOR_MODE = new VIDEOSubcommand(Command.VIDEO, 0x2A, "SENSOR_MODE", new[] { PacketType.Write, PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The SENSOR REGIONS subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand SENSOR_REGIONS = new VIDEOSubcommand(Command.VIDEO, 0x30, "SENSOR_REGIONS", new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The MIPI TX subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand MIPI_TX = new VIDEOSubcommand(Command.VIDEO, 0x31, "MIPI_TX", new[] { PacketType.Write });

        /// <summary>
        /// The BACKGROUND SEGMENTATION subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand BACKGROUND_SEGMENTATION = new VIDEOSubcommand(Command.VIDEO, 0x32, "BACKGROUND_SEGMENTATION", new[] { PacketType.Write, PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The VIDEO DEBUG subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand VIDEO_DEBUG = new VIDEOSubcommand(Command.VIDEO, 0x33, "VIDEO_DEBUG", new[] { PacketType.Read, PacketType.Reply, PacketType.Event });

        /// <summary>
        /// The ROOM BOUNDARY subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand ROOM_BOUNDARY = new VIDEOSubcommand(Command.VIDEO, 0x34, "ROOM_BOUNDARY", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The PRIVACY COVER subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand PRIVACY_COVER = new VIDEOSubcommand(Command.VIDEO, 0x35, "PRIVACY_COVER", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The SOURCE MODE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand SOURCE_MODE = new VIDEOSubcommand(Command.VIDEO, 0x36, "SOURCE_MODE", new[] { PacketType.Write, PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The PLAZA MODE DC PANO subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand PLAZA_MODE_DC_PANO = new VIDEOSubcommand(Command.VIDEO, 0x37, "PLAZA_MODE_DC_PANO", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The CAM CALIB PARAMS subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand CAM_CALIB_PARAMS = new VIDEOSubcommand(Command.VIDEO, 0x38, "CAM_CALIB_PARAMS", new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The STREAM NAME subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand STREAM_NAME = new VIDEOSubcommand(Command.VIDEO, 0x40, "STREAM_NAME", new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The MODE CONFIG subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand MODE_CONFIG = new VIDEOSubcommand(Command.VIDEO, 0x41, "MODE_CONFIG", new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The IMAGE CORRECTION MODE subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand IMAGE_CORRECTION_MODE = new VIDEOSubcommand(Command.VIDEO, 0x42, "IMAGE_CORRECTION_MODE", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The SCREEN DETECTION subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand SCREEN_DETECTION = new VIDEOSubcommand(Command.VIDEO, 0x43, "SCREEN_DETECTION", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The REFLECTION DETECTION subcommand.
        /// </summary>
        public static readonly VIDEOSubcommand REFLECTION_DETECTION = new VIDEOSubcommand(Command.VIDEO, 0x44, "REFLECTION_DETECTION", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
    }
}
