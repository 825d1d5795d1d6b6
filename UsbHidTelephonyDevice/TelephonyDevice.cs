/*
 * Wraps one USB HID headset or telephony device and turns its HID usages and, when available, its
 * GNP packets into the ITelephonyDevice state, commands and events. The constructor chooses a main
 * top-level collection, probes which LED, telephony and feature usages it declares, and, for GNP
 * devices, finds a working GNP address and reads the firmware version, audio name, initial call
 * state and caller ID support. Callers take a cross-process named semaphore through Lock before
 * most Set* methods, which write HID output usages or send GNP packets under deviceLockObject.
 * Incoming HID button reports and GNP event packets are serialized on eventLockObject, update the
 * cached state flags and raise ButtonInput, StateChanged or BatteryStatusChanged. Battery and
 * busylight support are probed lazily and cached in nullable flags, and Dispose tears down the
 * semaphore, event hooks, GNP handler and USB device.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices;

namespace UsbHidTelephonyDevice
{
    /// <summary>
    /// Holds two kinds of fields: readonly capability flags fixed in the constructor from the HID
    /// descriptor and GNP probes, and mutable state flags that change both through the Set* methods
    /// and through device input. Protected fields and virtual methods let derived classes change
    /// the output behaviour while reusing the input dispatch below.
    /// </summary>
    internal class TelephonyDevice : ITelephonyDevice, IDisposable
    {
        /// <summary>
        /// ButtonInput and StateChanged are raised from the HID and GNP input handlers, so
        /// subscribers run on the thread delivering that input and inside eventLockObject.
        /// BatteryStatusChanged is raised only from GNP battery event packets.
        /// </summary>
        public event EventHandler<ButtonInputEventArgs> ButtonInput;
        public event EventHandler<StateChangeEventArgs> StateChanged;
        public event EventHandler<BatteryChangeEventArgs> BatteryStatusChanged;

        /// <summary>
        /// Usage pages matched against the descriptor and against the page of each incoming report.
        /// For GNP devices the constructor swaps the standard LED and telephony pages for
        /// USAGE_PAGE_GN_LED and USAGE_PAGE_GN_TELEPHONY, so the same usage ids below are used on
        /// either page.
        /// </summary>
        protected const ushort USAGE_PAGE_LED = 0x08;
        private const ushort USAGE_PAGE_BUTTON = 0x09;
        private const ushort USAGE_PAGE_TELEPHONY = 0x0B;
        private const ushort USAGE_PAGE_CONSUMER = 0x0C;
        private const ushort USAGE_PAGE_GN_TELEPHONY = 0xff30;
        private const ushort USAGE_PAGE_GN_LED = 0xff40;
        private const ushort USAGE_PAGE_GN_EXT_BUTTONS = 0xff50;
        private const ushort USAGE_PAGE_GN_MISC = 0xff60;

        /// <summary>
        /// LED usages are always looked up on ledUsagePage. USAGE_LED_HOLD and
        /// USAGE_TEL_HOOK_SWITCH share the value 0x20, which is harmless because they are only ever
        /// used with different pages.
        /// </summary>
        protected const ushort USAGE_LED_OFF_HOOK = 0x0017;
        protected const ushort USAGE_LED_MIC_MUTE = 0x21;
        protected const ushort USAGE_LED_ONLINE = 0x2A;
        protected const ushort USAGE_LED_OFFLINE = 0x2B;
        private const ushort USAGE_LED_MUTE = 0x09;
        private const ushort USAGE_LED_RING = 0x18;
        private const ushort USAGE_LED_MESSAGE_WAIT = 0x19;
        private const ushort USAGE_LED_HOLD = 0x20;

        /// <summary>
        /// Telephony usages share one switch in OnButtonInputReceived together with
        /// USAGE_GN_REJECT_CALL, USAGE_GN_OUT_OF_RANGE and USAGE_GN_PSEUDO_OFF_HOOK, so all of
        /// these values must stay distinct or the switch no longer compiles.
        /// </summary>
        private const ushort USAGE_TEL_HOOK_SWITCH = 0x20;
        private const ushort USAGE_TEL_FLASH = 0x21;
        private const ushort USAGE_TEL_REDIAL = 0x24;
        private const ushort USAGE_TEL_ONLINE = 0x2A;
        private const ushort USAGE_TEL_SPEAKER_PHONE = 0x2B;
        private const ushort USAGE_TEL_PHONE_MUTE = 0x2F;
        private const ushort USAGE_TEL_SPEED_DIAL = 0x50;
        private const ushort USAGE_TEL_VOICE_MAIL = 0x70;
        private const ushort USAGE_TEL_LINE_BUSY = 0x97;
        private const ushort USAGE_TEL_RINGER = 0x9E;
        private const ushort USAGE_TEL_PHONE_KEY_0 = 0xB0;
        private const ushort USAGE_TEL_PHONE_KEY_1 = 0xB1;
        private const ushort USAGE_TEL_PHONE_KEY_2 = 0xB2;
        private const ushort USAGE_TEL_PHONE_KEY_3 = 0xB3;
        private const ushort USAGE_TEL_PHONE_KEY_4 = 0xB4;
        private const ushort USAGE_TEL_PHONE_KEY_5 = 0xB5;
        private const ushort USAGE_TEL_PHONE_KEY_6 = 0xB6;
        private const ushort USAGE_TEL_PHONE_KEY_7 = 0xB7;
        private const ushort USAGE_TEL_PHONE_KEY_8 = 0xB8;
        private const ushort USAGE_TEL_PHONE_KEY_9 = 0xB9;
        private const ushort USAGE_TEL_PHONE_KEY_STAR = 0xBA;
        private const ushort USAGE_TEL_PHONE_KEY_POUND = 0xBB;

        /// <summary>
        /// Usages on the generic button page; only reports arriving from that page are mapped to
        /// the custom buttons and the clear key.
        /// </summary>
        private const ushort USAGE_BUTTON_1 = 0x01;
        private const ushort USAGE_BUTTON_2 = 0x02;
        private const ushort USAGE_BUTTON_3 = 0x03;
        private const ushort USAGE_BUTTON_CLEAR = 0x07;

        /// <summary>
        /// Consumer page usages for the volume keys and fire alarm, dispatched from whichever
        /// collection carries the consumer page.
        /// </summary>
        private const ushort USAGE_CON_FIRE_ALARM = 0x107;
        private const ushort USAGE_CON_VOLUME_UP = 0xE9;
        private const ushort USAGE_CON_VOLUME_DOWN = 0xEA;

        /// <summary>
        /// Feature usages on USAGE_PAGE_GN_MISC; the constructor reads them once as feature
        /// switches and later changes arrive as input reports on the same page.
        /// </summary>
        private const ushort USAGE_GN_MISC_QD_CONNECTION = 0x0001;
        private const ushort USAGE_GN_MISC_JACK_CONNECTION = 0x0002;
        /// <summary>
        /// USAGE_GN_PSEUDO_OFF_HOOK is an output on the GN LED page and an input on the GN
        /// telephony page, USAGE_GN_OUT_OF_RANGE is probed on telephonyUsagePage, and
        /// USAGE_GN_TELEPHONY_CONTROL is a feature switch used only as a fallback in
        /// SelectProprietaryHidTelephonyInterface.
        /// </summary>
        private const ushort USAGE_GN_PSEUDO_OFF_HOOK = 0xFFFB;
        private const ushort USAGE_GN_OUT_OF_RANGE = 0xFFFC;
        private const ushort USAGE_GN_REJECT_CALL = 0xFFFD;
        private const ushort USAGE_GN_TELEPHONY_CONTROL = 0xFFFF;

        /// <summary>
        /// Bit masks applied to the first state byte of the GNP USB state read in the constructor;
        /// for example a byte of 0x23 gives online and off hook and pseudo off hook, but not line
        /// busy.
        /// </summary>
        private const uint CALL_STATE_FLAG_ONLINE = 0x1;
        private const uint CALL_STATE_FLAG_OFFHOOK = 0x2;
        private const uint CALL_STATE_FLAG_LINE_BUSY = 0x4;
        private const uint CALL_STATE_FLAG_PSEUDO_OFFHOOK = 0x20;

        /// <summary>
        /// The attach, detach, battery and busy-state values are compared against Data[0] of
        /// incoming GNP event packets to choose how OnGnProtocolEventPacketReceived handles them.
        /// </summary>
        private const byte GNP_DEVICE_ATTACH_EVENT = 0x01;
        private const byte GNP_DEVICE_DETACH_EVENT = 0x02;
        private const byte GNP_DEVICE_STATUS = 0x26;
        private const byte GNP_DEVICE_STATUS_CONNECTED = 0x03;
        private const byte CONNECTION_TYPE_BR_EDR = 0x01;
        private const byte GNP_STATUS_HS_BATTERY = 0x02;
        private const byte GNP_STATUS_BUSY_STATE = 0x08;
        private const byte GNP_IDENT_TYPE_HEADSET = 0x01;

        /// <summary>
        /// Compared with the preferred softphone byte read from the device; any other value makes
        /// SelectProprietaryHidTelephonyInterface write the preference.
        /// </summary>
        private const Int32 SKYPE_SOFTPHONE_ID = 7;

        protected const int LED_FLASH_INTERVAL = 300;

        /// <summary>
        /// State flags written both by the Set* methods and by the input handlers. isBusylightOn
        /// stays null until the busylight state is read or reported, which lets
        /// CheckBusylightSupport fill it from its first read response. pendingBusylightOff
        /// remembers a requested off state until the device reports its busy state through
        /// OnIdleBusy.
        /// </summary>
        private bool isPseudoOffHook;
        private bool isOnline;
        private bool isLineBusy;
        private bool isOutOfRange;
        private bool? isBusylightOn;
        private bool isLocked;
        private bool pendingBusylightOff;

        /// <summary>
        /// GNP destination addresses for battery and busylight requests. They start at 1, are reset
        /// to targetGnpAddress on each probe, become 4 when the device only answers there, and take
        /// the source address of any battery or busy-state event packet.
        /// </summary>
        private byte batteryInfoGnpAddress;
        private byte busylightStateGnpAddress;

        /// <summary>
        /// State and capability flags shared with derived classes. isBatteryStatusSupported and
        /// isSetBusylightSupported are tri-state: null means not probed yet, and the Check* methods
        /// probe the device again while they stay null.
        /// </summary>
        protected bool isRinging;
        protected bool isMuted;
        protected bool isOffHook;
        protected bool isOnHold;
        protected bool hasHookSwitch;
        protected bool hasHold;
        protected bool hasOutbandRinger;
        protected bool? isBatteryStatusSupported;
        protected bool? isSetBusylightSupported;

        /// <summary>
        /// usbDevice becomes null in Dispose; from then on every method that checks it throws
        /// DeviceRemovedException and OnButtonInputReceived drops input. With
        /// cacheBusylightSupportCheckResult false, CheckBusylightSupport queries the device on
        /// every call instead of once.
        /// </summary>
        protected IUsbHidDevice usbDevice;
        protected bool cacheBusylightSupportCheckResult;
        protected object deviceLockObject;

        /// <summary>
        /// gnProtocolHandler exists only when the descriptor reports GNP support.
        /// topLevelCollection carries all outputs and the state inputs, while buttonTlc and
        /// consumerTlc are optional extra input collections that may be null.
        /// </summary>
        protected GnProtocol.IGnProtocol gnProtocolHandler;
        protected ITopLevelCollection topLevelCollection;
        protected ITopLevelCollection buttonTlc;
        protected ITopLevelCollection consumerTlc;

        /// <summary>
        /// targetGnpAddress ends as 1 or 8 after the constructor's ident probe and is the address
        /// for all GNP commands except battery and busylight.
        /// </summary>
        private readonly byte targetGnpAddress;
        private readonly object eventLockObject;
        private readonly string semaphoreName;
        private Semaphore globalDeviceSemaphore;
        /// <summary>
        /// Chosen once after the GNP probe, so every later output write and usage check uses the
        /// pages that match the protocol actually in use.
        /// </summary>
        private readonly ushort ledUsagePage;
        private readonly ushort telephonyUsagePage;

        // Supported features of the device
        private readonly bool hasGnProtocolSupport;
        /// <summary>
        /// Capability flags, fixed in the constructor and never changed afterwards.
        /// </summary>
        private readonly bool hasPseudoHookSwitch;
        private readonly bool hasOnline;
        private readonly bool hasMute;
        private readonly bool hasMicrophoneMute;
        private readonly bool hasMessageWaiting;
        private readonly bool hasInbandRinger;
        /// <summary>
        /// True means hook switch or mute reports carry the actual state; false means each report
        /// is a toggle press that the matching On*Event method interprets.
        /// </summary>
        private readonly bool isHookSwitchEventAbsolute;
        private readonly bool isMicMuteEventAbsolute;
        private readonly bool isCallerIdSupported;
        private readonly bool isLineBusySupported;
        private readonly bool isOutOfRangeSupported;
        private readonly bool isQDConnectionStateSupported;
        private readonly bool isJackConnectionStateSupported;

        /// <summary>
        /// Read live from the wrapped usbDevice on every access rather than cached.
        /// </summary>
        public int ProductId
        {
            get { return usbDevice.ProductId.Value; }
        }

        public string Name
        {
            get { return usbDevice.Name; }
        }

        /// <summary>
        /// Set once in the constructor from the main collection's device path; Equals and
        /// GetHashCode both depend on it.
        /// </summary>
        public string UsbDevicePath { get; private set; }

        public string DeviceInstanceId
        {
            get { return usbDevice.DeviceInstanceId.Value; }
        }

        public string SerialNumber
        {
            get { return usbDevice.SerialNumber.Value; }
        }

        public string AudioDeviceName { get; private set; }

        public Version FirmwareVersion { get; private set; }

        public bool IsHookStateSupported
        {
            get { return hasHookSwitch; }
        }

        public bool IsInBandRingerSupported
        {
            get { return hasInbandRinger; }
        }

        public bool IsOutBandRingerSupported
        {
            get { return hasOutbandRinger; }
        }

        public bool HasProprietaryHidTelephonyInterface
        {
            get { return hasGnProtocolSupport; }
        }

        /// <summary>
        /// True whenever any collection uses the standard telephony page, independent of which
        /// collection the constructor chose as main.
        /// </summary>
        public bool IsLyncCompliant
        {
            get { return usbDevice.TopLevelCollections.Contains(UsagePage.Get(USAGE_PAGE_TELEPHONY)); }
        }

        /// <summary>
        /// Either LED mute usage counts as support; SetMicrophoneMuted prefers USAGE_LED_MIC_MUTE
        /// when both exist.
        /// </summary>
        public bool IsMicrophoneMuteSupported
        {
            get { return hasMute || hasMicrophoneMute; }
        }

        public bool IsCallOnHoldSupported
        {
            get { return hasHold; }
        }

        public bool IsMessageWaitingSupported
        {
            get { return hasMessageWaiting; }
        }

        public bool IsQDConnectionStateSupported
        {
            get { return isQDConnectionStateSupported; }
        }

        public bool IsJackConnectionStateSupported
        {
            get { return isJackConnectionStateSupported; }
        }

        public bool IsLineBusySupported
        {
            get { return isLineBusySupported; }
        }

        public bool IsOutOfRangeSupported
        {
            get { return isOutOfRangeSupported; }
        }

        /// <summary>
        /// Reading this may send a GNP request: once if results are cached, on every read
        /// otherwise.
        /// </summary>
        public bool IsSetBusylightSupported
        {
            get { return CheckBusylightSupport(); }
        }

        public bool IsAudioLinkSupported
        {
            get { return hasOnline; }
        }

        public bool IsCommunicationLinkSupported
        {
            get { return hasPseudoHookSwitch; }
        }

        public bool IsCallerIdSupported
        {
            get { return isCallerIdSupported; }
        }

        /// <summary>
        /// The first read may block on a GNP round trip through CheckBatteryStatusSupport; later
        /// reads use the cached result once it is known.
        /// </summary>
        public bool IsBatteryStatusSupported
        {
            get { return CheckBatteryStatusSupport(); }
        }

        /// <summary>
        /// Set true by the constructor; SetRinger consults it to decide whether both ringers or
        /// only the out-of-band ringer are switched on.
        /// </summary>
        public bool UseInBandRinger { get; set; }

        public bool IsMicrophoneMuted
        {
            get { return isMuted; }
        }

        public bool IsRinging
        {
            get { return isRinging; }
        }

        public bool IsOffHook
        {
            get { return isOffHook; }
        }

        public bool IsOnHold
        {
            get { return isOnHold; }
        }

        public bool IsLineBusy
        {
            get { return isLineBusy; }
        }

        public bool IsOutOfRange
        {
            get { return isOutOfRange; }
        }

        /// <summary>
        /// An unknown busylight state (null) is reported as off.
        /// </summary>
        public bool IsBusylightOn
        {
            get { return isBusylightOn.GetValueOrDefault(); }
        }

        /// <summary>
        /// Changed only by GNP attach and detach events through OnHeadsetDockedOrUndocked, so it
        /// stays false on devices without GNP.
        /// </summary>
        public bool IsHeadsetDocked { get; private set; }

        public bool IsHeadsetQDConnected { get; private set; }

        public bool IsHeadsetJackConnected { get; private set; }

        /// <summary>
        /// Reflects the initial GNP state read and later device reports, not the value passed to
        /// SetAudioLinkState or SetCommunicationLinkState.
        /// </summary>
        public bool IsAudioLinkOpen
        {
            get { return isOnline; }
        }

        public bool IsCommunicationLinkOpen
        {
            get { return isPseudoOffHook; }
        }

        public bool IsLocked
        {
            get { return isLocked; }
        }

        // Constructs the telephony device wrapper by passing it the Usb HID device object.
        // If the telephony top-level collection can not be opened an exception is thrown.
        internal TelephonyDevice(IUsbHidDevice usbDevice, bool cacheBusylightSupportCheckResult = true)
        {
            // The main collection is picked in order of preference: the collection with main usage
            // page 0xFF00, then the standard telephony page, then the consumer page. When only the
            // consumer page is found it is also recorded as consumerTlc, so it is not opened or
            // subscribed a second time further down.
            this.usbDevice = usbDevice;
            this.cacheBusylightSupportCheckResult = cacheBusylightSupportCheckResult;
            deviceLockObject = new object();
            eventLockObject = new object();
            lock (deviceLockObject)
            {
                topLevelCollection =
                    usbDevice.TopLevelCollections.FirstOrDefault(x => x.MainUsagePage.Id == 0xFF00);
                if (topLevelCollection == null)
                {
                    topLevelCollection = usbDevice.TopLevelCollections.FirstOrDefault(x => x.MainUsagePage.Id == USAGE_PAGE_TELEPHONY);
                    if (topLevelCollection == null)
                    {
                        topLevelCollection = usbDevice.TopLevelCollections.FirstOrDefault(x => x.MainUsagePage.Id == USAGE_PAGE_CONSUMER);
                        if (topLevelCollection == null)
                        {
                            // Thrown before any collection is opened, so a failed construction
                            // leaves nothing to close.
                            throw new ArgumentException("The HID device has no telephony support");
                        }
                        consumerTlc = topLevelCollection;
                    }
                }
                // The collection must be open before its device path, usages and feature switches
                // are read below.
                topLevelCollection.Open();
                UsbDevicePath = topLevelCollection.DevicePath.Value;
                FirmwareVersion = usbDevice.FirmwareVersion.Version;
                AudioDeviceName = usbDevice.Name;
                UseInBandRinger = true;
                hasGnProtocolSupport = usbDevice.HasGnProtocolSupport;

                // Use GNP if telephony device descriptor specifies GNP support.
                targetGnpAddress = 1; // Default GN Address
                // Battery and busylight requests start at the default address; the Check* probes
                // and incoming events may later move them.
                batteryInfoGnpAddress = 1;
                busylightStateGnpAddress = 1;
                if (hasGnProtocolSupport)
                {
                    gnProtocolHandler = new GnProtocolOverUsbHid.GnProtocolOverUsbHid(usbDevice);
                    // Ident probe loop: the first attempt uses address 1; any exception switches
                    // to address 8 and retries once; a second failure turns GNP support off so the
                    // rest of the GNP setup is skipped. For a device answering only at 8, the
                    // first attempt throws, targetGnpAddress becomes 8, and the second attempt
                    // succeeds and ends the loop.
                    var retry = false;
                    do
                    {
                        try
                        {
                            var identVersionCommand = GnProtocol.GnpCommands.GnpIdentVersion;
                            identVersionCommand.DestinationAddress = targetGnpAddress;
                            var gnpResponse = gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(identVersionCommand);
                            // Cleared right after a successful response so the loop ends whichever
                            // attempt succeeded.
                            retry = false;

                            // Some sub devices does not return a valid version, but we want to keep the one of the base.
                            try
                            {
                                // A version string that does not parse is ignored, leaving the
                                // firmware version read from the USB descriptor.
                                FirmwareVersion = new Version(GnpDataSerializer.DeserializeAsciiString(gnpResponse.Data, 1, true));
                            }
                            catch
                            {
                            }
                        }
                        catch (Exception)
                        {
                            if (retry)
                            {
                                // hasGnProtocolSupport is readonly but may still be assigned here
                                // in the constructor; false makes the later page choice fall back
                                // to the standard LED and telephony pages.
                                hasGnProtocolSupport = false;
                                retry = false;
                            }
                            else
                            {
                                targetGnpAddress = 8;
                                retry = true;
                            }
                        }
                    } while (retry);

                    if (hasGnProtocolSupport)
                    {
                        Trace.WriteLine(string.Format("TelephonyDevice: targetGnpAddress = {0}", targetGnpAddress));
                        // Event packets are subscribed only after a working address is known, and
                        // unsubscribed again in Dispose.
                        gnProtocolHandler.GnProtocolEventPacketReceived += OnGnProtocolEventPacketReceived;

                        try
                        {
                            var identAudioNameCommand = GnProtocol.GnpCommands.GnpIdentAudioName;
                            identAudioNameCommand.DestinationAddress = targetGnpAddress;
                            var gnpResponse = gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(identAudioNameCommand);
                            // On failure the audio name stays the USB device name set earlier.
                            AudioDeviceName = GnpDataSerializer.DeserializeAsciiString(gnpResponse.Data, 1, true);
                        }
                        catch (Exception)
                        {
                        }

                        // Only checked for GNP devices, so the communication link stays
                        // unsupported on any other device.
                        hasPseudoHookSwitch = topLevelCollection.HasUsage(USAGE_PAGE_GN_LED, USAGE_GN_PSEUDO_OFF_HOOK, UsageType.UsageButton, ReportType.OutputReport);

                        // Read current telephony state using GNP if state read is supported
                        try
                        {
                            uint callStateFlags = 0;
                            var usbStateReadCommand = GnpCommands.GnpStatusUsbStateRead;
                            usbStateReadCommand.DestinationAddress = targetGnpAddress;
                            var gnpResponse = gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(usbStateReadCommand);
                            // A failed read leaves all four flags false, which the seeding steps
                            // below then treat as on hook, offline and not busy.
                            callStateFlags = gnpResponse.Data[1]; // reading 1 byte (not considering bytes #2 and #3 which should always be zero anyway)
                            isOffHook = (callStateFlags & CALL_STATE_FLAG_OFFHOOK) != 0;
                            isPseudoOffHook = (callStateFlags & CALL_STATE_FLAG_PSEUDO_OFFHOOK) != 0;
                            isOnline = (callStateFlags & CALL_STATE_FLAG_ONLINE) != 0;
                            isLineBusy = (callStateFlags & CALL_STATE_FLAG_LINE_BUSY) != 0;
                        }
                        catch (Exception)
                        {
                            // Ignore -> leaving initial state unset
                        }

                        // Check if caller ID is supported
                        try
                        {
                            // Support is probed by sending the caller ID write command with its
                            // default data; any exception marks caller ID as unsupported, and
                            // SetCallerId then does nothing.
                            var callerIdWriteCommand = GnpCommands.GnpStatusCallerIdWrite;
                            callerIdWriteCommand.DestinationAddress = targetGnpAddress;
                            gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(callerIdWriteCommand);
                            isCallerIdSupported = true;
                        }
                        catch (Exception)
                        {
                            isCallerIdSupported = false;
                        }
                    }
                }

                // Determine features supported by product
                ledUsagePage = hasGnProtocolSupport ? USAGE_PAGE_GN_LED : USAGE_PAGE_LED;
                telephonyUsagePage = hasGnProtocolSupport ? USAGE_PAGE_GN_TELEPHONY : USAGE_PAGE_TELEPHONY;
                // LED and ringer usages are checked as output reports, line busy and out of range
                // as input reports, and the QD and jack states as feature reports, matching how
                // each is later written or received.
                hasHookSwitch = topLevelCollection.HasUsage(ledUsagePage, USAGE_LED_OFF_HOOK,
                                                            UsageType.UsageButton, ReportType.OutputReport);
                hasOnline = topLevelCollection.HasUsage(ledUsagePage, USAGE_LED_ONLINE, UsageType.UsageButton,
                                                        ReportType.OutputReport);
                hasMicrophoneMute = topLevelCollection.HasUsage(ledUsagePage,
                                                                USAGE_LED_MIC_MUTE, UsageType.UsageButton, ReportType.OutputReport);
                hasMute = topLevelCollection.HasUsage(ledUsagePage, USAGE_LED_MUTE, UsageType.UsageButton, ReportType.OutputReport);
                hasHold = topLevelCollection.HasUsage(ledUsagePage, USAGE_LED_HOLD, UsageType.UsageButton, ReportType.OutputReport);
                hasMessageWaiting = topLevelCollection.HasUsage(ledUsagePage,
                                                                USAGE_LED_MESSAGE_WAIT, UsageType.UsageButton,
                                                                ReportType.OutputReport);
                hasInbandRinger = topLevelCollection.HasUsage(ledUsagePage,
                                                              USAGE_LED_RING, UsageType.UsageButton, ReportType.OutputReport);
                hasOutbandRinger = topLevelCollection.HasUsage(telephonyUsagePage,
                                                               USAGE_TEL_RINGER, UsageType.UsageButton,
                                                               ReportType.OutputReport);
                isLineBusySupported = topLevelCollection.HasUsage(telephonyUsagePage,
                                                                  USAGE_TEL_LINE_BUSY, UsageType.UsageButton,
                                                                  ReportType.InputReport);
                // On a device without GNP this looks up a GN usage id on the standard telephony
                // page.
                isOutOfRangeSupported = topLevelCollection.HasUsage(telephonyUsagePage,
                                                                  USAGE_GN_OUT_OF_RANGE, UsageType.UsageButton,
                                                                  ReportType.InputReport);
                isQDConnectionStateSupported = topLevelCollection.HasUsage(
                    USAGE_PAGE_GN_MISC,
                    USAGE_GN_MISC_QD_CONNECTION, UsageType.UsageButton, ReportType.FeatureReport);
                isJackConnectionStateSupported = topLevelCollection.HasUsage(
                    USAGE_PAGE_GN_MISC, USAGE_GN_MISC_JACK_CONNECTION, UsageType.UsageButton,
                    ReportType.FeatureReport);

                // Initial read of headset docking state
                if (isQDConnectionStateSupported)
                {
                    // The feature read gives the connection state at startup; when it reads
                    // connected, the collection's input switch state for the same usage is set on
                    // as well, so it starts from the state just read instead of off.
                    IsHeadsetQDConnected = topLevelCollection.GetFeatureSwitch(Usage.Get(USAGE_PAGE_GN_MISC, USAGE_GN_MISC_QD_CONNECTION));
                    if (IsHeadsetQDConnected)
                    {
                        topLevelCollection.SetInputSwitchInternalStateToOn(Usage.Get(USAGE_PAGE_GN_MISC, USAGE_GN_MISC_QD_CONNECTION));
                    }
                }

                if (isJackConnectionStateSupported)
                {
                    IsHeadsetJackConnected = topLevelCollection.GetFeatureSwitch(Usage.Get(USAGE_PAGE_GN_MISC, USAGE_GN_MISC_JACK_CONNECTION));
                    if (IsHeadsetJackConnected)
                    {
                        topLevelCollection.SetInputSwitchInternalStateToOn(Usage.Get(USAGE_PAGE_GN_MISC, USAGE_GN_MISC_JACK_CONNECTION));
                    }
                }

                // Only meaningful when the hook switch LED exists; otherwise
                // isHookSwitchEventAbsolute stays false and hook reports are treated as toggles.
                if (hasHookSwitch)
                {
                    // Absolute if there is a hook switch usage, otherwise relative
                    isHookSwitchEventAbsolute =
                        topLevelCollection.IsButtonUsageAbsolute(telephonyUsagePage,
                                                                 USAGE_TEL_HOOK_SWITCH,
                                                                 ReportType.InputReport);
                    // isOffHook can only be true here through the GNP state read, so the
                    // collection's hook switch state is seeded only on GNP devices with absolute
                    // hook reporting.
                    if (isHookSwitchEventAbsolute && isOffHook)
                    {
                        topLevelCollection.SetInputSwitchInternalStateToOn(Usage.Get(telephonyUsagePage,
                                                                              USAGE_TEL_HOOK_SWITCH));
                    }
                }

                if (hasMute || hasMicrophoneMute)
                {
                    // Absolute if there is a mute usage, otherwise relative
                    isMicMuteEventAbsolute =
                        topLevelCollection.IsButtonUsageAbsolute(telephonyUsagePage,
                                                                 USAGE_TEL_PHONE_MUTE,
                                                                 ReportType.InputReport);
                }

                // The pseudo hook, line busy and online switch states are seeded the same way from
                // the GNP state read; pseudo hook always uses the GN telephony page because it
                // only exists on GNP devices.
                if (hasPseudoHookSwitch && isPseudoOffHook)
                {
                    topLevelCollection.SetInputSwitchInternalStateToOn(Usage.Get(
                        USAGE_PAGE_GN_TELEPHONY, USAGE_GN_PSEUDO_OFF_HOOK));
                }

                if (isLineBusySupported && isLineBusy)
                {
                    topLevelCollection.SetInputSwitchInternalStateToOn(Usage.Get(
                        telephonyUsagePage, USAGE_TEL_LINE_BUSY));
                }

                if (hasOnline && isOnline)
                {
                    topLevelCollection.SetInputSwitchInternalStateToOn(Usage.Get(
                        telephonyUsagePage, USAGE_TEL_ONLINE));
                }

                // Enforce only to have one handle to device at any time.
                semaphoreName = topLevelCollection.DevicePath.Value;
                // Builds the semaphore name from the device path with each invalid file name
                // character replaced by '_', then prefixes it with Global\ so every session on the
                // machine shares it; Lock creates the semaphore lazily under this name.
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    // Replace invalid file name characters with '_'
                    semaphoreName = semaphoreName.Replace(c, '_');
                }
                semaphoreName = @"Global\" + semaphoreName;

                // Input handlers are attached only after all state is seeded, so early reports see
                // consistent flags.
                topLevelCollection.ButtonInputReceived += OnButtonInputReceived;

                // Get additional HID buttons
                buttonTlc =
                    usbDevice.TopLevelCollections.FirstOrDefault(
                        x => x.MainUsagePage.Id == USAGE_PAGE_BUTTON);
                // An extra generic button collection, when present, feeds the same handler and
                // must be opened to deliver reports.
                if (buttonTlc != null)
                {
                    buttonTlc.ButtonInputReceived += OnButtonInputReceived;
                    buttonTlc.Open();
                }

                // Get additional CONSUMER buttons (ex. Volume up/down and Fire Alarm)
                if (consumerTlc == null)
                {
                    // Looked up here only when the consumer collection was not already chosen as
                    // the main one.
                    consumerTlc =
                        usbDevice.TopLevelCollections.FirstOrDefault(
                            x => x.MainUsagePage.Id == USAGE_PAGE_CONSUMER);
                }
                // Skipped when the consumer collection is the main collection, which is already
                // open and subscribed; a second subscription would deliver each report twice.
                if (consumerTlc != null && consumerTlc != topLevelCollection)
                {
                    consumerTlc.ButtonInputReceived += OnButtonInputReceived;
                    consumerTlc.Open();
                }

                // Send attach event in case of USB/cradle
                if (hasGnProtocolSupport)
                {
                    // Sent without waiting for a reply, and any error is ignored.
                    SendAttachEvent();
                }
                else
                {
                    // Without GNP both support flags are fixed to false, so the Check* probes
                    // never run and never touch the absent protocol handler.
                    isBatteryStatusSupported = false;
                    isSetBusylightSupported = false;
                }
            }
        }

        /// <summary>
        /// Creates or opens a named semaphore with one slot and waits up to 10 ms for it. Returns
        /// true when this instance holds it; calling again while holding it returns true without
        /// waiting, so one Unlock releases it. If the semaphore cannot be created or opened, the
        /// call returns false and the next Lock tries again.
        /// </summary>
        public bool Lock()
        {
            // For sharing of a telephony device between processes
            if (globalDeviceSemaphore == null)
            {
                try
                {
                    bool createdNew;
                    // When the name already exists the code opens the existing semaphore by name
                    // instead.
                    globalDeviceSemaphore = new Semaphore(1, 1, semaphoreName, out createdNew);
                    if (!createdNew)
                    {
                        globalDeviceSemaphore = Semaphore.OpenExisting(semaphoreName);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(
                        @"TelephonyDevice: Exception while creating/opening device semaphore: " +
                        ex.Message);
                    globalDeviceSemaphore = null;
                }
            }
            if (globalDeviceSemaphore != null && !isLocked)
            {
                try
                {
                    // The short timeout makes a lock held by another process or instance fail
                    // quickly instead of blocking the caller.
                    isLocked = globalDeviceSemaphore.WaitOne(10);
                    Trace.WriteLine(string.Format(@"TelephonyDevice: {0} lock {1}", Name, (isLocked ? "acquired" : "denied")));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("TelephonyDevice.Lock(): WaitOne() exception: " + ex.Message);
                    isLocked = false;
                }
            }
            return isLocked;
        }

        /// <summary>
        /// Releases only when this instance holds the lock; isLocked is cleared even if Release
        /// throws.
        /// </summary>
        public void Unlock()
        {
            if (globalDeviceSemaphore != null && isLocked)
            {
                try
                {
                    globalDeviceSemaphore.Release();
                    Trace.WriteLine(@"TelephonyDevice: " + Name + @" unlocked");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(@"TelephonyDevice.Unlock(): Release() exception: " +
                                    ex.Message);
                }
                isLocked = false;
            }
        }

        /// <summary>
        /// Requires Lock. Without a hook switch LED the call is ignored and isOffHook keeps its
        /// previous value.
        /// </summary>
        public virtual void SetHookState(bool offHook)
        {
            if (!isLocked)
            {
                throw new DeviceNotLockedException("Device not locked");
            }
            lock (deviceLockObject)
            {
                if (usbDevice == null)
                {
                    throw new DeviceRemovedException("Device has been removed");
                }
                if (hasHookSwitch)
                {
                    Trace.WriteLine(string.Format(@"Setting {0}.LED_OFF_HOOK = {1}",
                                                  Name, offHook));
                    topLevelCollection.SetHidButtonOutput(ledUsagePage, USAGE_LED_OFF_HOOK,
                                                          offHook);
                    isOffHook = offHook;
                }
            }
        }

        /// <summary>
        /// Requires Lock and acts only when the state changes. isMuted is updated even when no mute
        /// LED exists, which matters because OnMicrophoneMuteEvent compares absolute device reports
        /// against it.
        /// </summary>
        public virtual void SetMicrophoneMuted(bool muted)
        {
            if (!isLocked)
            {
                throw new DeviceNotLockedException("Device not locked");
            }
            lock (deviceLockObject)
            {
                if (usbDevice == null)
                {
                    throw new DeviceRemovedException("Device has been removed");
                }
                if (isMuted != muted)
                {
                    if (hasMicrophoneMute)
                    {
                        Trace.WriteLine(string.Format(
                            @"Setting {0}.LED_MICROPHONE_MUTE = {1}", Name,
                            muted));
                        topLevelCollection.SetHidButtonOutput(ledUsagePage,
                                                              USAGE_LED_MIC_MUTE, muted);
                    }
                    else if (hasMute)
                    {
                        Trace.WriteLine(string.Format(@"Setting {0}.LED_MUTE = {1}",
                                                      Name,
                                                      muted));
                        topLevelCollection.SetHidButtonOutput(ledUsagePage,
                                                              USAGE_LED_MUTE, muted);
                    }
                    isMuted = muted;
                }
            }
        }

        /// <summary>
        /// Same as SetRinger(ringing, false): the ringer choice then depends on UseInBandRinger.
        /// </summary>
        public void SetRinger(bool ringing)
        {
            SetRinger(ringing, false);
        }

        /// <summary>
        /// The caller ID is sent after the ringer is switched on and never when it is switched off;
        /// SetCallerId needs the lock as well.
        /// </summary>
        public void SetRinger(bool ringing, string callerId)
        {
            SetRinger(ringing, false);
            if (ringing)
            {
                SetCallerId(callerId);
            }
        }

        /// <summary>
        /// Requires Lock. Off clears both ringers. On with noRingTone or UseInBandRinger sets every
        /// ringer the device has; otherwise the out-of-band ringer is preferred and the in-band LED
        /// is used only as a fallback. For example, a device with both ringers and UseInBandRinger
        /// false gets only TEL_RINGER. isRinging is updated first because OnHookSwitchEvent reads
        /// it.
        /// </summary>
        public virtual void SetRinger(bool ringing, bool noRingTone)
        {
            if (!isLocked)
            {
                throw new DeviceNotLockedException("Device not locked");
            }
            lock (deviceLockObject)
            {
                if (usbDevice == null)
                {
                    throw new DeviceRemovedException("Device has been removed");
                }
                isRinging = ringing;
                if (!ringing)
                {
                    if (hasInbandRinger)
                    {
                        Trace.WriteLine(string.Format(@"Setting {0}.LED_RING = false", Name));
                        topLevelCollection.SetHidButtonOutput(ledUsagePage, USAGE_LED_RING,
                                                              false);
                    }
                    if (hasOutbandRinger)
                    {
                        Trace.WriteLine(string.Format(@"Setting {0}.TEL_RINGER = false", Name));
                        topLevelCollection.SetHidButtonOutput(telephonyUsagePage,
                                                              USAGE_TEL_RINGER, false);
                    }
                }
                else
                {
                    if (noRingTone || UseInBandRinger)
                    {
                        if (hasInbandRinger)
                        {
                            Trace.WriteLine(string.Format(@"Setting {0}.LED_RING = true", Name));
                            topLevelCollection.SetHidButtonOutput(ledUsagePage,
                                                                  USAGE_LED_RING, true);
                        }
                        if (hasOutbandRinger)
                        {
                            Trace.WriteLine(string.Format(@"Setting {0}.TEL_RINGER = true", Name));
                            topLevelCollection.SetHidButtonOutput(telephonyUsagePage,
                                                                  USAGE_TEL_RINGER,
                                                                  true);
                        }
                    }
                    else
                    {
                        if (hasOutbandRinger)
                        {
                            Trace.WriteLine(string.Format(@"Setting {0}.TEL_RINGER = true", Name));
                            topLevelCollection.SetHidButtonOutput(telephonyUsagePage,
                                                                  USAGE_TEL_RINGER,
                                                                  true);
                        }
                        else
                        {
                            if (hasInbandRinger)
                            {
                                Trace.WriteLine(string.Format(@"Setting {0}.LED_RING = true", Name));
                                topLevelCollection.SetHidButtonOutput(ledUsagePage,
                                                                      USAGE_LED_RING,
                                                                      true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires Lock; isOnHold follows the request even when the device has no hold LED.
        /// </summary>
        public virtual void SetCallOnHold(bool onHold)
        {
            if (!isLocked)
            {
                throw new DeviceNotLockedException("Device not locked");
            }
            lock (deviceLockObject)
            {
                if (usbDevice == null)
                {
                    throw new DeviceRemovedException("Device has been removed");
                }
                isOnHold = onHold;
                if (hasHold)
                {
                    Trace.WriteLine(string.Format(@"Setting {0}.LED_HOLD = {1}", Name, onHold));
                    topLevelCollection.SetHidButtonOutput(ledUsagePage, USAGE_LED_HOLD,
                                                          onHold);
                }
            }
        }

        /// <summary>
        /// Unlike the other LED setters this one does not check Lock; it only needs the device to
        /// be present.
        /// </summary>
        public virtual void SetMessageWaiting(bool msgWaiting)
        {
            lock (deviceLockObject)
            {
                if (usbDevice == null)
                {
                    throw new DeviceRemovedException("Device has been removed");
                }
                if (hasMessageWaiting)
                {
                    Trace.WriteLine(string.Format(@"Setting {0}.USAGE_LED_MESSAGE_WAIT = {1}", Name, msgWaiting));
                    topLevelCollection.SetHidButtonOutput(ledUsagePage,
                                                          USAGE_LED_MESSAGE_WAIT,
                                                          msgWaiting);
                }
            }
        }

        /// <summary>
        /// Requires Lock and a non-empty caller ID on a device that passed the caller ID probe. The
        /// data is a format byte, a zero byte, the UTF-8 text and a trailing zero; for "12" that is
        /// 1, 0, 0x31, 0x32, 0, five bytes in total. Send errors are logged, not thrown.
        /// </summary>
        public virtual void SetCallerId(string callerId)
        {
            if (!isLocked)
            {
                throw new DeviceNotLockedException("Device not locked");
            }
            lock (deviceLockObject)
            {
                if (usbDevice == null)
                {
                    throw new DeviceRemovedException("Device has been removed");
                }
                if (isCallerIdSupported && !string.IsNullOrEmpty(callerId))
                {
                    try
                    {
                        var dataPacket = GnpCommands.GnpStatusCallerIdWrite;
                        dataPacket.DestinationAddress = targetGnpAddress;
                        var callerIdBytes = Encoding.UTF8.GetBytes(callerId);
                        dataPacket.Data = new byte[callerIdBytes.Length + 3];
                        dataPacket.Data[0] = 1; // Caller ID format is UTF8
                        dataPacket.Data[1] = 0;
                        Array.Copy(callerIdBytes, 0, dataPacket.Data, 2, callerIdBytes.Length);
                        dataPacket.Data[callerIdBytes.Length + 2] = 0;
                        Trace.WriteLine(string.Format(@"Setting {0}.CallerId = '{1}'", Name,
                                                      callerId));
                        gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(dataPacket);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(string.Format(
                            @"ERROR: {0}.SetCallerId failed. Exception: {1}", Name,
                            e.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Requires Lock. A requested off state is remembered so a later device status event can
        /// repeat it; OnIdleBusy clears it once the device reports its busy state.
        /// </summary>
        public virtual void SetBusylightState(bool on)
        {
            if (!isLocked)
            {
                throw new DeviceNotLockedException("Device not locked");
            }
            pendingBusylightOff = !on;
            InternalSetBusylightState(on);
        }

        /// <summary>
        /// Shared by SetBusylightState and the background repeat tasks, so it does not check Lock.
        /// The support check may send its own read first; the write goes to
        /// busylightStateGnpAddress with the state in Data[1], and errors are only logged.
        /// </summary>
        private void InternalSetBusylightState(bool on)
        {
            lock (deviceLockObject)
            {
                if (usbDevice == null)
                {
                    throw new DeviceRemovedException("Device has been removed");
                }
                if (CheckBusylightSupport())
                {
                    try
                    {
                        var dataPacket = GnpCommands.GnpStatusBusyStateWrite;
                        dataPacket.DestinationAddress = busylightStateGnpAddress;
                        dataPacket.Data[1] = (byte)(on ? 1 : 0);
                        Trace.WriteLine(string.Format(@"Setting {0}.BusylightState = {1} using GNP addr. {2}", Name, on, busylightStateGnpAddress));
                        gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(dataPacket);
                        isSetBusylightSupported = true;
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(string.Format(@"ERROR: {0}.Busylight state = {1} failed. Exception: {2}", Name, on, e.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Does not require Lock and does not change isOnline, which only device reports update.
        /// </summary>
        public virtual void SetAudioLinkState(bool linkOpen)
        {
            lock (deviceLockObject)
            {
                if (usbDevice == null)
                {
                    throw new DeviceRemovedException("Device has been removed");
                }
                if (hasOnline)
                {
                    Trace.WriteLine(string.Format(@"Setting {0}.LED_ON_LINE = {1}", Name,
                                                  linkOpen));
                    topLevelCollection.SetHidButtonOutput(ledUsagePage, USAGE_LED_ONLINE,
                                                          linkOpen);
                }
            }
        }

        /// <summary>
        /// Writes on the GN LED page regardless of ledUsagePage, since hasPseudoHookSwitch can only
        /// be true on GNP devices.
        /// </summary>
        public virtual void SetCommunicationLinkState(bool linkOpen)
        {
            lock (deviceLockObject)
            {
                if (usbDevice == null)
                {
                    throw new DeviceRemovedException("Device has been removed");
                }
                if (hasPseudoHookSwitch)
                {
                    Trace.WriteLine(string.Format(@"Setting {0}.LED_PSEUDO_OFF_HOOK = {1}", Name, linkOpen));
                    topLevelCollection.SetHidButtonOutput(USAGE_PAGE_GN_LED, USAGE_GN_PSEUDO_OFF_HOOK, linkOpen);
                }
            }
        }

        /// <summary>
        /// Returns a default BatteryStatus when support is missing, when the request fails, or when
        /// the response has fewer than three data bytes. Data[1] carries bit 0 charging and bit 1
        /// battery low, and Data[2] the level; flags 0x03 with level 40 give charging, low and 40
        /// percent.
        /// </summary>
        public virtual BatteryStatus GetBatteryStatus()
        {
            var result = new BatteryStatus();
            lock (deviceLockObject)
            {
                if (usbDevice == null)
                {
                    throw new DeviceRemovedException("Device has been removed");
                }
                // The support check runs outside this method's try block, so exceptions other than
                // a NACK from its probe reach the caller.
                if (CheckBatteryStatusSupport())
                {
                    try
                    {
                        var dataPacket = GnpCommands.GnpStatusHsBatteryRead;
                        dataPacket.DestinationAddress = batteryInfoGnpAddress;
                        dataPacket.SequenceNumber = 0;
                        var gnpResponse = gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(dataPacket);
                        if (gnpResponse.Data.Length > 2)
                        {
                            var stateFlags = gnpResponse.Data[1];
                            result.Charging = (stateFlags & 0x01) != 0;
                            result.BatteryLow = (stateFlags & 0x02) != 0;
                            result.LevelInPercent = gnpResponse.Data[2];
                        }
                        isBatteryStatusSupported = true;
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(string.Format(@"ERROR: {0}.GetBatteryStatus() failed. GNP addr: {1}. Exception: {2}", Name, batteryInfoGnpAddress, e.Message));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This implementation has no phone numbers and returns null for every id; derived classes
        /// may override it.
        /// </summary>
        public virtual string GetPhoneNumber(PhoneNumberId id)
        {
            return null;
        }

        /// <summary>
        /// No-op without GNP; otherwise requires Lock. Reads the preferred softphone and writes it
        /// only when it differs from SKYPE_SOFTPHONE_ID. If the read itself fails, the GN telephony
        /// control feature switch is set instead when the descriptor has one.
        /// </summary>
        public void SelectProprietaryHidTelephonyInterface()
        {
            if (!hasGnProtocolSupport)
            {
                return;
            }
            if (!isLocked)
            {
                throw new DeviceNotLockedException("Device not locked");
            }
            lock (deviceLockObject)
            {
                if (usbDevice == null)
                {
                    throw new DeviceRemovedException("Device has been removed");
                }
                try
                {
                    var command = GnpCommands.GnpConfigPreferredSoftphoneRead;
                    command.DestinationAddress = targetGnpAddress;
                    var gnpReadResponse = gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(command);
                    if (gnpReadResponse.Data[1] != SKYPE_SOFTPHONE_ID)
                    {
                        var write = false;
                        // Permission is granted when Data[1] is 1. If the permission query throws,
                        // the write still goes ahead but without config mode, and config mode is
                        // ended only when the query succeeded.
                        var hasConfigMode = false;
                        try
                        {
                            command = GnpCommands.GnpDeviceGetConfigModePermissionRead;
                            command.DestinationAddress = targetGnpAddress;
                            var cfgPermissionResponse = gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(command);
                            var cfgPermission = cfgPermissionResponse.Data[1] == 1;
                            write = cfgPermission;
                            hasConfigMode = true;
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(@"GNP_DEVICE_GET_CONFIG_MODE_PERMISSION exception: " + ex.Message);
                            write = true;
                        }
                        if (write)
                        {
                            try
                            {
                                command = GnpCommands.GnpConfigPreferredSoftphoneWrite;
                                command.DestinationAddress = targetGnpAddress;
                                gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(command);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(@"Failed to set preferred softphone to 'Skype'. Exception: " + ex.Message);
                            }
                            if (hasConfigMode)
                            {
                                try
                                {
                                    command = GnpCommands.GnpDeviceEndConfigModePermissionWrite;
                                    command.DestinationAddress = targetGnpAddress;
                                    gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(command);
                                }
                                catch(Exception ex)
                                {
                                    Trace.WriteLine(@"GNP_DEVICE_END_CONFIG_MODE exception: " + ex.Message);
                                }
                            }
                        }
                        else
                        {
                            Trace.WriteLine(@"Configuration update permission denied");
                        }
                    }
                }
                catch (Exception)
                {
                    // Only failures outside the inner try blocks, chiefly the first read, land
                    // here, so the feature switch is the fallback when the softphone preference
                    // cannot be read.
                    if (topLevelCollection.HasUsage(USAGE_PAGE_GN_TELEPHONY,
                                                    USAGE_GN_TELEPHONY_CONTROL, UsageType.UsageButton, ReportType.FeatureReport))
                    {
                        topLevelCollection.SetFeatureSwitch(Usage.Get(USAGE_PAGE_GN_TELEPHONY,
                                                               USAGE_GN_TELEPHONY_CONTROL), true);
                    }
                }
            }
        }

        /// <summary>
        /// Fire-and-forget: uses SendGnProtocolPacket without waiting for a response and ignores
        /// any exception.
        /// </summary>
        private void SendAttachEvent()
        {
            try
            {
                var attachEventCommand = GnProtocol.GnpCommands.GnpDeviceAttachEvent;
                attachEventCommand.DestinationAddress = targetGnpAddress;
                gnProtocolHandler.SendGnProtocolPacket(attachEventCommand);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Release and close the semaphore first, then unhook the GNP handler before disposing it,
        /// then unhook every HID collection before disposing the USB device. Fields are nulled, so
        /// a second call finds nothing to do.
        /// </summary>
        public virtual void Dispose()
        {
            lock (deviceLockObject)
            {
                if (globalDeviceSemaphore != null)
                {
                    if (isLocked)
                    {
                        globalDeviceSemaphore.Release();
                        isLocked = false;
                    }
                    globalDeviceSemaphore.Close();
                    globalDeviceSemaphore.Dispose();
                    globalDeviceSemaphore = null;
                }

                if (gnProtocolHandler != null)
                {
                    gnProtocolHandler.GnProtocolEventPacketReceived -= OnGnProtocolEventPacketReceived;
                    gnProtocolHandler.Dispose();
                    gnProtocolHandler = null;
                }
                if (usbDevice != null)
                {
                    if (topLevelCollection != null)
                    {
                        topLevelCollection.ButtonInputReceived -= OnButtonInputReceived;
                    }
                    if (buttonTlc != null)
                    {
                        buttonTlc.ButtonInputReceived -= OnButtonInputReceived;
                    }
                    if (consumerTlc != null)
                    {
                        consumerTlc.ButtonInputReceived -= OnButtonInputReceived;
                    }
                    usbDevice.Dispose();
                    usbDevice = null;
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Two devices are equal when they have the same runtime type and USB device path, which
        /// keeps Equals consistent with GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && GetType() == obj.GetType() && ((TelephonyDevice)obj).UsbDevicePath.Equals(UsbDevicePath);
        }

        public override int GetHashCode()
        {
            return UsbDevicePath.GetHashCode();
        }

        /// <summary>
        /// Each On* state method stores the new value before raising the event, so subscribers
        /// reading the matching property already see it.
        /// </summary>
        internal virtual void OnOnLine(bool value)
        {
            isOnline = value;
            if (StateChanged != null)
            {
                StateChanged(this, new StateChangeEventArgs
                {
                    State = StateId.AudioLink,
                    Value = value
                });
            }
        }

        internal virtual void OnLineBusy(bool value)
        {
            isLineBusy = value;
            if (StateChanged != null)
            {
                StateChanged(this, new StateChangeEventArgs
                {
                    State = StateId.LineBusy,
                    Value = value
                });
            }
        }

        /// <summary>
        /// isOutOfRange also changes how CheckBatteryStatusSupport and CheckBusylightSupport treat
        /// a NACK.
        /// </summary>
        internal virtual void OnOutOfRange(bool value)
        {
            isOutOfRange = value;
            if (StateChanged != null)
            {
                StateChanged(this, new StateChangeEventArgs
                {
                    State = StateId.OutOfRange,
                    Value = value
                });
            }
        }

        internal virtual void OnBatteryStatus(BatteryChangeEventArgs args)
        {
            if (BatteryStatusChanged != null)
            {
                BatteryStatusChanged(this, args);
            }
        }

        /// <summary>
        /// A busy-state report from the device ends any pending off request, so later device status
        /// events no longer repeat it.
        /// </summary>
        internal virtual void OnIdleBusy(bool value)
        {
            pendingBusylightOff = false;
            isBusylightOn = value;
            if (StateChanged != null)
            {
                StateChanged(this, new StateChangeEventArgs
                {
                    State = StateId.IdleBusy,
                    Value = value
                });
            }
        }

        /// <summary>
        /// Since IsHeadsetDocked starts false, the first attach raises an event but a detach before
        /// any attach does not.
        /// </summary>
        internal virtual void OnHeadsetDockedOrUndocked(bool isDocked)
        {
            // Only report changes
            if (IsHeadsetDocked != isDocked)
            {
                IsHeadsetDocked = isDocked;
                if (StateChanged != null)
                {
                    StateChanged(this, new StateChangeEventArgs
                    {
                        State = StateId.HeadsetDocked,
                        Value = isDocked
                    });
                }
            }
        }

        /// <summary>
        /// Unlike docking, QD and jack events are raised on every report, even when the value is
        /// unchanged.
        /// </summary>
        internal virtual void OnHeadsetQdConnectOrDisconnect(bool isQdConnected)
        {
            IsHeadsetQDConnected = isQdConnected;
            if (StateChanged != null)
            {
                StateChanged(this, new StateChangeEventArgs
                {
                    State = StateId.HeadsetQDConnected,
                    Value = isQdConnected
                });
            }
        }

        internal virtual void OnHeadsetJackConnectOrDisconnect(bool isJackConnected)
        {
            IsHeadsetJackConnected = isJackConnected;
            if (StateChanged != null)
            {
                StateChanged(this, new StateChangeEventArgs
                {
                    State = StateId.HeadsetJackConnected,
                    Value = isJackConnected
                });
            }
        }

        /// <summary>
        /// Absolute reports set the hook state directly. Relative reports force off hook while
        /// ringing, so a press answers the call; otherwise they toggle it. For example, starting on
        /// hook and not ringing, one press gives off hook and the next gives on hook. The event
        /// carries the resulting state, not the raw report value.
        /// </summary>
        internal virtual void OnHookSwitchEvent(bool offHook, bool isAbsolute)
        {
            if (isAbsolute)
            {
                isOffHook = offHook;
            }
            else
            {
                if (IsRinging)
                {
                    // Skype behavior, accept call when ringing
                    isOffHook = true;
                }
                else
                {
                    isOffHook = !IsOffHook;
                }
            }
            if (ButtonInput != null)
            {
                ButtonInput(this, new ButtonInputEventArgs()
                {
                    Button = ButtonId.HookSwitch,
                    Value = isOffHook
                });
            }
        }

        internal virtual void OnPseudoHookSwitchEvent(bool offHook)
        {
            isPseudoOffHook = offHook;
            if (StateChanged != null)
            {
                StateChanged(this, new StateChangeEventArgs
                {
                    State = StateId.CommunicationLink,
                    Value = offHook
                });
            }
        }

        /// <summary>
        /// Does not change isMuted itself; the application is expected to call SetMicrophoneMuted
        /// in response.
        /// </summary>
        internal virtual void OnMicrophoneMuteEvent(bool muted, bool isAbsolute)
        {
            if (ButtonInput != null)
            {
                // An absolute report equal to the state last set through SetMicrophoneMuted raises
                // nothing, so only a real difference reaches the subscriber.
                if (isAbsolute)
                {
                    // Fire ButtonInput event only if mute state differs from the pc mute state
                    if (isMuted != muted)
                    {
                        ButtonInput(this, new ButtonInputEventArgs()
                        {
                            Button = ButtonId.MicMute,
                            Value = muted
                        });
                    }
                }
                else
                {
                    // For softphone to fire the ButtonInput event when relative hid events are produced
                    ButtonInput(this, new ButtonInputEventArgs()
                    {
                        Button = ButtonId.MicMute,
                        Value = null
                    });
                }
            }
        }

        /// <summary>
        /// Raises ButtonInput only when there are subscribers; a null value is passed through
        /// unchanged.
        /// </summary>
        internal virtual void RaiseButtonEvent(ButtonId buttonId, bool? value)
        {
            if (ButtonInput != null)
            {
                ButtonInput(this, new ButtonInputEventArgs()
                {
                    Button = buttonId,
                    Value = value
                });
            }
        }

        /// <summary>
        /// Probes once: a read at targetGnpAddress that succeeds caches true. On a NACK while out
        /// of range it returns true without caching, so the next call probes again. Otherwise it
        /// retries at address 4 and caches true with that address on success. A NACK with an
        /// unknown command or subcommand code from either attempt caches false; other codes leave
        /// the flag null, returning false now and probing again later. Exceptions other than
        /// GnpNackException are not caught here.
        /// </summary>
        private bool CheckBatteryStatusSupport()
        {
            if (!isBatteryStatusSupported.HasValue)
            {
                batteryInfoGnpAddress = targetGnpAddress;
                var dataPacket = GnpCommands.GnpStatusHsBatteryRead;
                try
                {
                    dataPacket.DestinationAddress = batteryInfoGnpAddress;
                    dataPacket.SequenceNumber = 0;
                    gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(dataPacket);
                    isBatteryStatusSupported = true;
                }
                catch (GnpNackException ex)
                {
                    if (IsOutOfRange) // We might need a delay
                    {
                        return true;
                    }
                    try
                    {
                        dataPacket.DestinationAddress = 4;
                        dataPacket.SequenceNumber = 0;
                        gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(dataPacket);
                        batteryInfoGnpAddress = 4;
                        isBatteryStatusSupported = true;
                    }
                    catch (GnpNackException ex2)
                    {
                        if (ex2.NackCode == NackSubcommand.GNP_NACK_UNKNOWN_CMD ||
                            ex2.NackCode == NackSubcommand.GNP_NACK_UNKNOWN_SUB_CMD)
                        {
                            isBatteryStatusSupported = false;
                        }
                    }
                    if (!isBatteryStatusSupported.HasValue)
                    {
                        if (ex.NackCode == NackSubcommand.GNP_NACK_UNKNOWN_CMD ||
                            ex.NackCode == NackSubcommand.GNP_NACK_UNKNOWN_SUB_CMD)
                        {
                            isBatteryStatusSupported = false;
                        }
                    }
                }
            }
            return isBatteryStatusSupported.GetValueOrDefault();
        }

        /// <summary>
        /// Same probe sequence as CheckBatteryStatusSupport, but it runs every call when caching is
        /// off, which also resets busylightStateGnpAddress each time. After a successful read it
        /// seeds isBusylightOn from Data[1] being 1, only if the state is still unknown.
        /// </summary>
        private bool CheckBusylightSupport()
        {
            if (!isSetBusylightSupported.HasValue || !cacheBusylightSupportCheckResult)
            {
                var statusBusyStateReadPacket = GnpCommands.GnpStatusBusyStateRead;
                busylightStateGnpAddress = targetGnpAddress;
                GnpPacket gnpResponse = null;
                try
                {
                    statusBusyStateReadPacket.DestinationAddress = busylightStateGnpAddress;
                    statusBusyStateReadPacket.SequenceNumber = 0;
                    gnpResponse = gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(
                        statusBusyStateReadPacket);
                    isSetBusylightSupported = true;
                }
                catch (GnpNackException ex)
                {
                    if(IsOutOfRange) // We might need a delay
                    {
                        return true;
                    }
                    try
                    {

                        statusBusyStateReadPacket.DestinationAddress = 4;
                        statusBusyStateReadPacket.SequenceNumber = 0;
                        gnpResponse = gnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(
                            statusBusyStateReadPacket);
                        busylightStateGnpAddress = 4;
                        isSetBusylightSupported = true;
                    }
                    catch (GnpNackException ex2)
                    {
                        if (ex2.NackCode == NackSubcommand.GNP_NACK_UNKNOWN_CMD ||
                            ex2.NackCode == NackSubcommand.GNP_NACK_UNKNOWN_SUB_CMD)
                        {
                            isSetBusylightSupported = false;
                        }
                    }
                    if (!isSetBusylightSupported.HasValue)
                    {
                        if (ex.NackCode == NackSubcommand.GNP_NACK_UNKNOWN_CMD ||
                            ex.NackCode == NackSubcommand.GNP_NACK_UNKNOWN_SUB_CMD)
                        {
                            isSetBusylightSupported = false;
                        }
                    }
                }
                if (isSetBusylightSupported == true && !isBusylightOn.HasValue &&
                    gnpResponse != null && gnpResponse.Data.Length > 1)
                {
                    isBusylightOn = (gnpResponse.Data[1] == 1);
                }
            }
            return isSetBusylightSupported.GetValueOrDefault();
        }

        /// <summary>
        /// Run on the thread pool from the GNP event handler; any exception is logged because
        /// nothing awaits the task.
        /// </summary>
        private void SetBusylightStateOnWhenHeadsetIsConnected()
        {
            try
            {
                InternalSetBusylightState(true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("TelephonyDevice.SetBusylightStateOnWhenHeadsetIsConnected exception: " + ex.Message);
            }
        }

        private void SetBusylightStateOffWhenHeadsetIsConnected()
        {
            try
            {
                InternalSetBusylightState(false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("TelephonyDevice.SetBusylightStateOffWhenHeadsetIsConnected exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Shared by the main, button and consumer collections. Input is dropped after Dispose.
        /// Reports from the standard telephony page are ignored on GNP devices, so that case below
        /// is only reached by devices without GNP. Dispatch is by usage page, then usage; unknown
        /// usages are ignored. Exceptions, including those thrown by subscribers, are logged and
        /// not rethrown.
        /// </summary>
        private void OnButtonInputReceived(object sender, HidButtonInputEventArgs hidButtonInputEventArgs)
        {
            Trace.WriteLine(
                string.Format(
                    "TelephonyDevice: Button input from {0}: MainUsagePage: 0x{1:X2}, UsagePage: 0x{2:X2}, Usage: 0x{3:X2}, value: {4}",
                    Name, hidButtonInputEventArgs.MainUsagePage.Id,
                    hidButtonInputEventArgs.UsageInfo.Usage.UsagePage.Id,
                    hidButtonInputEventArgs.UsageInfo.Usage.Id,
                    hidButtonInputEventArgs.Value));
            
            if (usbDevice == null)
                return;

            // If both telephony and led tlcs are present and GN protocol is available,
            // then ignore telephony tlc input events as they are also reported via GNP event packets.
            if (hidButtonInputEventArgs.UsageInfo.Usage.UsagePage.Id == USAGE_PAGE_TELEPHONY
                && HasProprietaryHidTelephonyInterface)
            {
                return;
            }
            
            // Serialized with OnGnProtocolEventPacketReceived so state flags and events from both
            // sources are handled one at a time.
            lock (eventLockObject)
            {
                try
                {
                    switch (hidButtonInputEventArgs.UsageInfo.Usage.UsagePage.Id)
                    {
                        case USAGE_PAGE_GN_TELEPHONY:
                        case USAGE_PAGE_TELEPHONY:
                            switch (hidButtonInputEventArgs.UsageInfo.Usage.Id)
                            {
                                case USAGE_TEL_HOOK_SWITCH:
                                    OnHookSwitchEvent(hidButtonInputEventArgs.Value, isHookSwitchEventAbsolute);
                                    break;
                                case USAGE_TEL_PHONE_MUTE:
                                    OnMicrophoneMuteEvent(hidButtonInputEventArgs.Value, isMicMuteEventAbsolute);
                                    break;
                                case USAGE_TEL_FLASH:
                                    RaiseButtonEvent(ButtonId.Flash, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_SPEAKER_PHONE:
                                    RaiseButtonEvent(ButtonId.SpeakerPhone, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_REDIAL:
                                    RaiseButtonEvent(ButtonId.Redial, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_GN_REJECT_CALL:
                                    RaiseButtonEvent(ButtonId.RejectCall, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_SPEED_DIAL:
                                    RaiseButtonEvent(ButtonId.SpeedDial, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_VOICE_MAIL:
                                    RaiseButtonEvent(ButtonId.VoiceMail, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_PHONE_KEY_0:
                                    RaiseButtonEvent(ButtonId.PhoneKey0, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_PHONE_KEY_1:
                                    RaiseButtonEvent(ButtonId.PhoneKey1, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_PHONE_KEY_2:
                                    RaiseButtonEvent(ButtonId.PhoneKey2, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_PHONE_KEY_3:
                                    RaiseButtonEvent(ButtonId.PhoneKey3, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_PHONE_KEY_4:
                                    RaiseButtonEvent(ButtonId.PhoneKey4, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_PHONE_KEY_5:
                                    RaiseButtonEvent(ButtonId.PhoneKey5, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_PHONE_KEY_6:
                                    RaiseButtonEvent(ButtonId.PhoneKey6, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_PHONE_KEY_7:
                                    RaiseButtonEvent(ButtonId.PhoneKey7, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_PHONE_KEY_8:
                                    RaiseButtonEvent(ButtonId.PhoneKey8, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_PHONE_KEY_9:
                                    RaiseButtonEvent(ButtonId.PhoneKey9, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_PHONE_KEY_STAR:
                                    RaiseButtonEvent(ButtonId.PhoneKeyStar, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_PHONE_KEY_POUND:
                                    RaiseButtonEvent(ButtonId.PhoneKeyPound, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_ONLINE:
                                    OnOnLine(hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_TEL_LINE_BUSY:
                                    OnLineBusy(hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_GN_OUT_OF_RANGE:
                                    OnOutOfRange(hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_GN_PSEUDO_OFF_HOOK:
                                    OnPseudoHookSwitchEvent(hidButtonInputEventArgs.Value);
                                    break;
                            }
                            break;
                        case USAGE_PAGE_CONSUMER:
                            switch (hidButtonInputEventArgs.UsageInfo.Usage.Id)
                            {
                                case USAGE_CON_VOLUME_UP:
                                    RaiseButtonEvent(ButtonId.VolumeUp, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_CON_VOLUME_DOWN:
                                    RaiseButtonEvent(ButtonId.VolumeDown, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_CON_FIRE_ALARM:
                                    RaiseButtonEvent(ButtonId.FireAlarm, hidButtonInputEventArgs.Value);
                                    break;
                            }
                            break;
                        case USAGE_PAGE_GN_MISC:
                            switch (hidButtonInputEventArgs.UsageInfo.Usage.Id)
                            {
                                case USAGE_GN_MISC_QD_CONNECTION:
                                    OnHeadsetQdConnectOrDisconnect(hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_GN_MISC_JACK_CONNECTION:
                                    OnHeadsetJackConnectOrDisconnect(hidButtonInputEventArgs.Value);
                                    break;
                            }
                            break;
                        case USAGE_PAGE_BUTTON:
                            switch (hidButtonInputEventArgs.UsageInfo.Usage.Id)
                            {
                                case USAGE_BUTTON_1:
                                    RaiseButtonEvent(ButtonId.CustomButton1, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_BUTTON_2:
                                    RaiseButtonEvent(ButtonId.CustomButton2, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_BUTTON_3:
                                    RaiseButtonEvent(ButtonId.CustomButton3, hidButtonInputEventArgs.Value);
                                    break;
                                case USAGE_BUTTON_CLEAR:
                                    RaiseButtonEvent(ButtonId.PhoneKeyClear, hidButtonInputEventArgs.Value);
                                    break;
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("TelephonyDevice.OnInputButtonData exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Handles unsolicited GNP packets under the same lock as HID input. Each recognised packet
        /// shape is handled by one branch, which returns; anything else is ignored. Exceptions are
        /// logged, not rethrown.
        /// </summary>
        private void OnGnProtocolEventPacketReceived(object sender, GnProtocolPacketInputEventArgs gnProtocolPacketInputEventArgs)
        {
            lock (eventLockObject)
            {
                try
                {
                    GnpPacket gnpPacket = gnProtocolPacketInputEventArgs.Packet;

                    // Three-byte packets with command 13 and Data[1] 1 and Data[2] 10 are docking
                    // events chosen by Data[0]; any other Data[0] value ends handling without an
                    // event.
                    if (gnpPacket.Command == 13 && gnpPacket.Data[1] == 1 && gnpPacket.Data[2] == 10 && gnpPacket.Data.Length == 3)
                    {
                        if (gnpPacket.Data[0] == GNP_DEVICE_ATTACH_EVENT)
                        {
                            OnHeadsetDockedOrUndocked(true);
                        }
                        else if (gnpPacket.Data[0] == GNP_DEVICE_DETACH_EVENT)
                        {
                            OnHeadsetDockedOrUndocked(false);
                        }
                        return;
                    }
                    
                    // Battery events use the same flag layout as GetBatteryStatus and also record
                    // the sender as the battery address and mark battery support as known.
                    if (gnpPacket.Command == 18 && gnpPacket.Data[0] == GNP_STATUS_HS_BATTERY && gnpPacket.Data.Length > 2)
                    {
                        var batteryStatus = new BatteryChangeEventArgs();
                        var statusFlags = gnpPacket.Data[1];
                        batteryStatus.Charging = (statusFlags & 0x01) != 0;
                        batteryStatus.BatteryLow = (statusFlags & 0x02) != 0;
                        batteryStatus.LevelInPercent = gnpPacket.Data[2];
                        batteryInfoGnpAddress = gnpPacket.SourceAddress;
                        isBatteryStatusSupported = true;
                        OnBatteryStatus(batteryStatus);
                        return;
                    }

                    // Busy-state events need exactly two data bytes; any nonzero state counts as
                    // on, and the sender becomes the busylight address.
                    if (gnpPacket.Command == 18 && gnpPacket.Data[0] == GNP_STATUS_BUSY_STATE && gnpPacket.Data.Length == 2)
                    {
                        busylightStateGnpAddress = gnpPacket.SourceAddress;
                        isSetBusylightSupported = true;
                        var state = gnpPacket.Data[1];
                        OnIdleBusy(state != 0);
                        return;
                    }

                    // Matches the device status packet with the given byte values, and only while
                    // the busylight is known to be on. The stored busylight request is then sent
                    // again: off if an off request is still pending, otherwise on.
                    if (gnpPacket.Command == 13 && gnpPacket.Data[0] == GNP_DEVICE_STATUS && gnpPacket.Data[1] == 1 && gnpPacket.Data.Length >= 12 && gnpPacket.Data[8] == 3 && gnpPacket.Data[11] == 4 && isBusylightOn.GetValueOrDefault())
                    {
                        if (pendingBusylightOff)
                        {
                            // Runs on a task so the handler returns without waiting for the GNP
                            // response, and without holding eventLockObject while it sends.
                            Task.Factory.StartNew(SetBusylightStateOffWhenHeadsetIsConnected);
                        }
                        else
                        {
                            Task.Factory.StartNew(SetBusylightStateOnWhenHeadsetIsConnected);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("TelephonyDevice.OnGnProtocolEventPacketReceived exception: " + ex.Message);
                }
            }
        }
    }
}
