using System;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.LanvaRen
{
	public class STATUSSubcommand : Subcommand
	{
        /// <summary>
        /// USB State
        /// </summary>
        public static readonly STATUSSubcommand USB_STATE = new STATUSSubcommand(Command.STATUS, 0, nameof(USB_STATE), new PacketType[] { PacketType.Read, PacketType.Event, PacketType.Reply });
        
        /// <summary>
        /// Caller ID Identifies type of phone call
        /// </summary>
        public static readonly STATUSSubcommand CALLER_ID = new STATUSSubcommand(Command.STATUS, 1, nameof(CALLER_ID), new PacketType[] { PacketType.Write, PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Hs_Battery. <seealso cref="CytaDor.DeviceApis.LanvaRen.Hs_Battery"/> for more info
        /// </summary>
        public static readonly STATUSSubcommand HS_BATTERY = new STATUSSubcommand(Command.STATUS, 2, nameof(HS_BATTERY), new PacketType[] { PacketType.Event, PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Hs-Undocked Msg
        /// </summary>
        public static readonly STATUSSubcommand HS_UNDOCKED = new STATUSSubcommand(Command.STATUS, 3, nameof(HS_UNDOCKED), new PacketType[] { PacketType.Write });
        
		/// <summary>
		/// Eh_Mode. OBSOLETE USE IHostportal auto_open_hardphone instead
		/// </summary>
        public static readonly STATUSSubcommand EHOOK_MODE = new STATUSSubcommand(Command.STATUS, 4, nameof(EHOOK_MODE), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Hs-Docked Msg
        /// </summary>
        public static readonly STATUSSubcommand HS_DOCKED = new STATUSSubcommand(Command.STATUS, 5, nameof(HS_DOCKED), new PacketType[] { PacketType.Write });
        
        /// <summary>
        /// Automatic Opening of the Hardphone (headset). Control whether
        ///  audio is automatically passed to the headset when it is undocked.
        ///  Can be used to disable or enable the automatic hook state management of the application
        /// </summary>
        public static readonly STATUSSubcommand AUTO_OPEN_HARDPHONE = new STATUSSubcommand(Command.STATUS, 6, nameof(AUTO_OPEN_HARDPHONE), new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        
        /// <summary>
        /// Current State
        /// </summary>
        public static readonly STATUSSubcommand CURRENT_STATE = new STATUSSubcommand(Command.STATUS, 7, nameof(CURRENT_STATE), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Busy State
        /// </summary>
        public static readonly STATUSSubcommand BUSY_STATE = new STATUSSubcommand(Command.STATUS, 8, nameof(BUSY_STATE), new PacketType[] { PacketType.Event, PacketType.Read, PacketType.Reply, PacketType.Write });
        
        /// <summary>
        /// Hs_Pairing.
        /// </summary>
        public static readonly STATUSSubcommand HS_PAIRING = new STATUSSubcommand(Command.STATUS, 9, nameof(HS_PAIRING), new PacketType[1]);
        
        /// <summary>
        /// Hs_Call_Status.
        /// </summary>
        public static readonly STATUSSubcommand HS_CALL_STATUS = new STATUSSubcommand(Command.STATUS, 10, nameof(HS_CALL_STATUS), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// RTC Time.
        /// </summary>
        public static readonly STATUSSubcommand RTC_TIME = new STATUSSubcommand(Command.STATUS, 11, nameof(RTC_TIME), new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
        
        /// <summary>
        /// RTC Notify.
        /// </summary>
        public static readonly STATUSSubcommand RTC_NOTIFY = new STATUSSubcommand(Command.STATUS, 12, nameof(RTC_NOTIFY), new PacketType[] { PacketType.Write });
        
        /// <summary>
        /// RTC Calibration.
        /// </summary>
        public static readonly STATUSSubcommand RTC_CALIB = new STATUSSubcommand(Command.STATUS, 13, nameof(RTC_CALIB), new PacketType[] { PacketType.Read, PacketType.Write, PacketType.Reply });
        
        /// <summary>
        /// Link Type. Used to request status update for the audio application after the headset completed bonding with a station
        /// </summary>
        public static readonly STATUSSubcommand HS_LINKING_OR_RTC_TIME_CHANGED = new STATUSSubcommand(Command.STATUS, 14, nameof(HS_LINKING_OR_RTC_TIME_CHANGED), new PacketType[1]);
        
        /// <summary>
        /// Cs_Battery.
        /// </summary>
        public static readonly STATUSSubcommand CS_BATTERY = new STATUSSubcommand(Command.STATUS, 15, nameof(CS_BATTERY), new PacketType[] { PacketType.Event, PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// DECT Density
        /// </summary>
        public static readonly STATUSSubcommand DECT_DENSITY = new STATUSSubcommand(Command.STATUS, 16, nameof(DECT_DENSITY), new PacketType[] { PacketType.Event, PacketType.Read, PacketType.Reply });

        /// <summary>
        /// DECT_Error_Counters
        /// </summary>
        public static readonly STATUSSubcommand DECT_ERROR_COUNTERS = new STATUSSubcommand(Command.STATUS, 17, nameof(DECT_ERROR_COUNTERS), new PacketType[] { PacketType.Event, PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Firmware Upgrade State
        /// </summary>
        public static readonly STATUSSubcommand FWU_STATE = new STATUSSubcommand(Command.STATUS, 18, nameof(FWU_STATE), new PacketType[1]);
        
        /// <summary>
        /// ANC Noise Level
        /// </summary>
        public static readonly STATUSSubcommand ANC_NOISE_LEVEL = new STATUSSubcommand(Command.STATUS, 19, nameof(ANC_NOISE_LEVEL), new PacketType[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// NMC. GAIA tunnel messages 
        /// </summary>
        public static readonly STATUSSubcommand NMC = new STATUSSubcommand(Command.STATUS, 20, nameof(NMC), new PacketType[1]);
        
        /// <summary>
        /// SDK. On off for Bluetooth HID over GATT functionality
        /// </summary>
        public static readonly STATUSSubcommand SDK = new STATUSSubcommand(Command.STATUS, 21, nameof(SDK), new PacketType[1]);
        
        /// <summary>
        /// WEAR Sensors. Configure Wear-Sensors
        /// </summary>
        public static readonly STATUSSubcommand WEAR_SENSORS = new STATUSSubcommand(Command.STATUS, 22, nameof(WEAR_SENSORS), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Camera. Control Camera AND Video Call status
        /// </summary>
        public static readonly STATUSSubcommand CAMERA = new STATUSSubcommand(Command.STATUS, 23, nameof(CAMERA), new PacketType[1]);
        
        /// <summary>
        /// Network
        /// </summary>
        public static readonly STATUSSubcommand NETWORK = new STATUSSubcommand(Command.STATUS, 25, nameof(NETWORK), new PacketType[1]);
        
        /// <summary>
        /// Wlan Connection
        /// </summary>
        public static readonly STATUSSubcommand WLAN_CONNECTION = new STATUSSubcommand(Command.STATUS, 27, nameof(WLAN_CONNECTION), new PacketType[1]);
        
        /// <summary>
        /// BT Scan Request
        /// </summary>
        public static readonly STATUSSubcommand GN_BT_SCAN = new STATUSSubcommand(Command.STATUS, 28, nameof(GN_BT_SCAN), new PacketType[1]);
        
        /// <summary>
        /// BT Connect Request
        /// </summary>
        public static readonly STATUSSubcommand GN_BT_CONNECT = new STATUSSubcommand(Command.STATUS, 29, nameof(GN_BT_CONNECT), new PacketType[1]);
        
        /// <summary>
        /// Gn Bt Get Device Status Request
        /// </summary>
        public static readonly STATUSSubcommand GN_BT_GET_DEVICE_STATUS = new STATUSSubcommand(Command.STATUS, 30, nameof(GN_BT_GET_DEVICE_STATUS), new PacketType[1]);
        
        /// <summary>
        /// Gn Bt Get Device List Request
        /// </summary>
        public static readonly STATUSSubcommand GN_BT_GET_DEVICE_LIST = new STATUSSubcommand(Command.STATUS, 31, nameof(GN_BT_GET_DEVICE_LIST), new PacketType[1]);
        
        /// <summary>
        /// Gn Bt Switch Active Device Request
        /// </summary>
        public static readonly STATUSSubcommand GN_BT_SWITCH_ACTIVE_DEVICE = new STATUSSubcommand(Command.STATUS, 32, nameof(GN_BT_SWITCH_ACTIVE_DEVICE), new PacketType[1]);
        
        /// <summary>
        /// Gn Bt Get Paired Devices
        /// </summary>
        public static readonly STATUSSubcommand GN_BT_GET_PAIRED_LIST = new STATUSSubcommand(Command.STATUS, 33, nameof(GN_BT_GET_PAIRED_LIST), new PacketType[1]);
        
        /// <summary>
        /// Gn Bt remove paired addr
        /// </summary>
        public static readonly STATUSSubcommand GN_BT_REMOVE_PAIRED_ADDR = new STATUSSubcommand(Command.STATUS, 34, nameof(GN_BT_REMOVE_PAIRED_ADDR), new PacketType[1]);
        
        /// <summary>
        /// Gn Bt Get Device Name
        /// </summary>
        public static readonly STATUSSubcommand GN_BT_GET_DEVICE_NAME = new STATUSSubcommand(Command.STATUS, 35, nameof(GN_BT_GET_DEVICE_NAME), new PacketType[1]);
        
        /// <summary>
        /// Gn Bt set link type
        /// </summary>
        public static readonly STATUSSubcommand GN_BT_SET_LINK_TYPE = new STATUSSubcommand(Command.STATUS, 36, nameof(GN_BT_SET_LINK_TYPE), new PacketType[1]);
        
        /// <summary>
        /// Gn Bt get link type
        /// </summary>
        public static readonly STATUSSubcommand GN_BT_GET_LINK_TYPE = new STATUSSubcommand(Command.STATUS, 37, nameof(GN_BT_GET_LINK_TYPE), new PacketType[1]);
        
        /// <summary>
        /// FenlarioPlus. Control FenlarioPlus
        /// </summary>
        public static readonly STATUSSubcommand JABRAPLUS = new STATUSSubcommand(Command.STATUS, 38, nameof(JABRAPLUS), new PacketType[1]);
        
		/// <summary>
		/// FWU Progress Status
		/// </summary>
        public static readonly STATUSSubcommand FWU_PROGRESS = new STATUSSubcommand(Command.STATUS, 39, nameof(FWU_PROGRESS), new PacketType[1]);
        
		/// <summary>
		/// Provide information of latest human presence and motion intensity estimation
		/// </summary>
        public static readonly STATUSSubcommand HUMAN_PRESENCE = new STATUSSubcommand(Command.STATUS, 40, nameof(HUMAN_PRESENCE), new PacketType[1]);

        /// <summary>
        /// Private so that the static fields remain the complete, closed set of status subcommands;
        /// nothing outside this class can create another instance with a new or repeated id. To
        /// extend the list, add a static field above with an id not already taken in the STATUS
        /// range, since no duplicate check is made here. The arguments go straight to the base
        /// constructor, so any validation or storage of command, id, name and packet types happens
        /// there.
        /// </summary>
        private STATUSSubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes)
        {
        }

	}
}
