namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
    /// <summary>
    /// Represents MIB leaf address components for accessing specific device parameters.
    /// </summary>
    public struct MibLeafAddress
    {
        /// <summary>
        /// Gets or sets the MIB level 2 address component.
        /// </summary>
        public byte Level2 { get; set; }
        
        /// <summary>
        /// Gets or sets the MIB level 3 address component.
        /// </summary>
        public byte Level3 { get; set; }
        
        /// <summary>
        /// Gets or sets the MIB level 4 address component.
        /// </summary>
        public byte Level4 { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MibLeafAddress"/> struct.
        /// </summary>
        /// <param name="level2">The MIB level 2 component.</param>
        /// <param name="level3">The MIB level 3 component.</param>
        /// <param name="level4">The MIB level 4 component.</param>
        public MibLeafAddress(byte level2, byte level3, byte level4)
        {
            Level2 = level2;
            Level3 = level3;
            Level4 = level4;
        }

        /// <summary>
        /// Returns the full 8-character hex address string.
        /// </summary>
        public override readonly string ToString() => $"{(byte)0x00:X2}{Level2:X2}{Level3:X2}{Level4:X2}";

        /// <summary>
        /// This gives the same text as ToString, which is the form placed on the command line.
        /// </summary>
        public static implicit operator string(MibLeafAddress address) => address.ToString();
    }

    /// <summary>
    /// Represents MIB parameter address and size information for regular device parameters.
    /// Used for parameters that don't require specific device identification.
    /// </summary>
    public struct MibParameter
    {
        /// <summary>
        /// Gets or sets the MIB leaf address.
        /// </summary>
        public MibLeafAddress LeafAddress { get; set; }
        
        /// <summary>
        /// Gets or sets the size of the parameter.
        /// </summary>
        public int LeafSize { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MibParameter"/> struct.
        /// </summary>
        /// <param name="leafAddress">The MIB leaf address.</param>
        /// <param name="leafSize">The parameter size.</param>
        public MibParameter(MibLeafAddress leafAddress, int leafSize)
        {
            LeafAddress = leafAddress;
            LeafSize = leafSize;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MibParameter"/> struct.
        /// </summary>
        /// <param name="level2">The MIB level 2 component.</param>
        /// <param name="level3">The MIB level 3 component.</param>
        /// <param name="level4">The MIB level 4 component.</param>
        /// <param name="leafSize">The parameter size.</param>
        public MibParameter(byte level2, byte level3, byte level4, int leafSize)
        {
            LeafAddress = new MibLeafAddress(level2, level3, level4);
            LeafSize = leafSize;
        }

        /// <summary>
        /// Returns the leaf address as a hexadecimal string.
        /// </summary>
        public readonly string GetLeafAddressString() => LeafAddress.ToString();

        /// <summary>
        /// Returns the leaf size as a decimal string of at least 2 digits.
        /// </summary>
        public readonly string GetLeafSizeString() => LeafSize < 10 ? LeafSize.ToString("D2") : LeafSize.ToString();

        /// <summary>
        /// Returns the complete MIB parameter as a command line parameter string.
        /// </summary>
        public override readonly string ToString() => $"{LeafAddress} {GetLeafSizeString()}";
    }

    /// <summary>
    /// Provides commonly used MIB parameters for VS3K device operations.
    /// MIB parameters are used to access device configuration and status information.
    /// </summary>
    public static class MibParameters
    {
        /// <summary>
        /// The default Target Page Group (TPG) for most VS3K operations.
        /// </summary>
        public const ushort DefaultTpg = 0x0000;
        
        /// <summary>
        /// The default Subsystem ID for most VS3K operations.
        /// </summary>
        public const ushort DefaultSubsystemId = 0x0000;

        /// <summary>
        /// Creates MIB parameter for querying firmware version.
        /// MIB: 0x01030000 08 - Read current running firmware version (Major, Minor, Patch, Build)
        /// </summary>
        /// <param name="deviceMacAddress">The MAC address of the target device.</param>
        /// <returns>MIB parameter configured for firmware version query.</returns>
        public static MibParameterWithDevice CreateFirmwareVersionQuery(MacAddress deviceMacAddress)
        {
            // Eight bytes are read back, matching the four version parts named in the summary.
            return new MibParameterWithDevice(deviceMacAddress, DefaultTpg, DefaultSubsystemId, 0x01, 0x03, 0x00, 8);
        }

        /// <summary>
        /// Creates MIB parameter for querying device serial number.
        /// MIB: 0x01000003 12 - Device serial number (12-character string)
        /// </summary>
        /// <param name="deviceMacAddress">The MAC address of the target device.</param>
        /// <returns>MIB parameter configured for serial number query.</returns>
        public static MibParameterWithDevice CreateSerialNumberQuery(MacAddress deviceMacAddress)
        {
            return new MibParameterWithDevice(deviceMacAddress, DefaultTpg, DefaultSubsystemId, 0x01, 0x00, 0x03, 12);
        }

        /// <summary>
        /// Creates MIB parameter for querying ITE firmware version.
        /// MIB: 0x05010102 16 - ITE firmware version (Major, Minor, Patch, Flags + 12 bytes)
        /// </summary>
        /// <param name="deviceMacAddress">The MAC address of the target device.</param>
        /// <returns>MIB parameter configured for ITE firmware version query.</returns>
        public static MibParameterWithDevice CreateIteFirmwareVersionQuery(MacAddress deviceMacAddress)
        {
            return new MibParameterWithDevice(deviceMacAddress, DefaultTpg, DefaultSubsystemId, 0x05, 0x01, 0x02, 16);
        }

        /// <summary>
        /// Creates MIB parameter for querying firmware bank information.
        /// MIB: 0x01030009 01 - Firmware bank status (FCB/SCB)
        /// </summary>
        /// <param name="deviceMacAddress">The MAC address of the target device.</param>
        /// <returns>MIB parameter configured for firmware bank query.</returns>
        public static MibParameterWithDevice CreateFirmwareBankQuery(MacAddress deviceMacAddress)
        {
            return new MibParameterWithDevice(deviceMacAddress, DefaultTpg, DefaultSubsystemId, 0x01, 0x03, 0x09, 1);
        }

        /// <summary>
        /// Creates MIB parameter for querying operation mode.
        /// MIB: 0x03010301 01 - Device operation mode (FCM/UCM)
        /// </summary>
        /// <param name="deviceMacAddress">The MAC address of the target device.</param>
        /// <returns>MIB parameter configured for operation mode query.</returns>
        public static MibParameterWithDevice CreateOperationModeQuery(MacAddress deviceMacAddress)
        {
            return new MibParameterWithDevice(deviceMacAddress, DefaultTpg, DefaultSubsystemId, 0x03, 0x01, 0x03, 1);
        }

        /// <summary>
        /// Creates MIB parameter for querying UPT firmware bank.
        /// MIB: 0x0103000A 02 - UPT firmware bank info (12 01/23)
        /// </summary>
        /// <param name="deviceMacAddress">The MAC address of the target device.</param>
        /// <returns>MIB parameter configured for UPT bank query.</returns>
        public static MibParameterWithDevice CreateUptBankQuery(MacAddress deviceMacAddress)
        {
            return new MibParameterWithDevice(deviceMacAddress, DefaultTpg, DefaultSubsystemId, 0x01, 0x03, 0x0A, 2);
        }

        /// <summary>
        /// Creates MIB parameter for querying firmware bank information.
        /// MIB: 0x01040003 255 - Bank 0 and 1 version and capabilities
        /// </summary>
        /// <param name="deviceMacAddress">The MAC address of the target device.</param>
        /// <returns>MIB parameter configured for bank info query.</returns>
        public static MibParameterWithDevice CreateBankInfoQuery(MacAddress deviceMacAddress)
        {
            // 255 is the largest size here that still fits in one byte.
            return new MibParameterWithDevice(deviceMacAddress, DefaultTpg, DefaultSubsystemId, 0x01, 0x04, 0x03, 255);
        }

        /// <summary>
        /// Creates MIB parameter for device reset command.
        /// MIB: 0x01060004 01 - Device reset command (set to 0x00)
        /// </summary>
        /// <param name="deviceMacAddress">The MAC address of the target device.</param>
        /// <returns>MIB parameter configured for device reset.</returns>
        public static MibParameterWithDevice CreateResetCommand(MacAddress deviceMacAddress)
        {
            // Only the size is fixed here. The value written is supplied by the command that uses
            // this parameter.
            return new MibParameterWithDevice(deviceMacAddress, DefaultTpg, DefaultSubsystemId, 0x01, 0x06, 0x04, 1);
        }

        /// <summary>
        /// Creates MIB parameter for disabling auto-LPPF during firmware update.
        /// MIB: 0x01090003 01 - Auto LPPF enable (set to 0x00)
        /// </summary>
        /// <param name="deviceMacAddress">The MAC address of the target device.</param>
        /// <returns>MIB parameter configured for auto-LPPF disable.</returns>
        public static MibParameterWithDevice CreateAutoLppfEnableCommand(MacAddress deviceMacAddress)
        {
            return new MibParameterWithDevice(deviceMacAddress, DefaultTpg, DefaultSubsystemId, 0x01, 0x09, 0x03, 1);
        }

        /// <summary>
        /// Creates MIB parameter for requesting Active mode.
        /// MIB: 0x01090101 01 - MAC Chain Deterministic mode (Normal = 1, Fast = 0)
        /// </summary>
        /// <returns>MIB parameter configured for mode request.</returns>
        public static MibParameter CreateRequestModeCommand()
        {
            // Unlike the other factories this is not addressed to a device, so it carries no MAC,
            // TPG or subsystem ID.
            return new MibParameter(0x01, 0x09, 0x01, 1);
        }

        /// <summary>
        /// Creates MIB parameter for ITE update access.
        /// MIB: 0x05010101 01 - ITE status (bit1) (set to 0x01)
        /// </summary>
        /// <param name="deviceMacAddress">The MAC address of the target device.</param>
        /// <returns>MIB parameter configured for ITE access.</returns>
        public static MibParameterWithDevice CreateIteAccessCommand(MacAddress deviceMacAddress)
        {
            return new MibParameterWithDevice(deviceMacAddress, DefaultTpg, DefaultSubsystemId, 0x05, 0x01, 0x01, 1);
        }

        /// <summary>
        /// Gets the standard MIB parameter for HDBT link status query.
        /// MIB: 0x03010102 01 - HDBT link status between devices
        /// </summary>
        public static readonly MibParameter HdbtLink = new MibParameter(0x03, 0x01, 0x02, 1);

        /// <summary>
        /// Gets the standard MIB parameter for MAC chain device information.
        /// MIB: 0x04010500 500 - MAC chain device information for all devices
        /// </summary>
        public static readonly MibParameter MACChainQuery = new MibParameter(0x04, 0x01, 0x05, 500);
    }

    /// <summary>
    /// Represents MIB parameter address and size information for device-specific parameters.
    /// Used for parameters that require device identification via MAC address.
    /// </summary>
    public struct MibParameterWithDevice
    {
        /// <summary>
        /// Gets or sets the MAC address of the target device.
        /// </summary>
        public MacAddress DeviceMacAddress { get; set; }
        
        /// <summary>
        /// Gets or sets the Target Page Group (TPG).
        /// </summary>
        public ushort TPG { get; set; }
        
        /// <summary>
        /// Gets or sets the Subsystem ID.
        /// </summary>
        public ushort SubsystemId { get; set; }
        
        /// <summary>
        /// Gets or sets the MIB leaf address.
        /// </summary>
        public MibLeafAddress LeafAddress { get; set; }
        
        /// <summary>
        /// Gets or sets the size of the parameter.
        /// </summary>
        public int LeafSize { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MibParameterWithDevice"/> struct.
        /// </summary>
        /// <param name="deviceMacAddress">The device MAC address.</param>
        /// <param name="tpg">The Target Page Group.</param>
        /// <param name="subsystemId">The subsystem ID.</param>
        /// <param name="leafAddress">The MIB leaf address.</param>
        /// <param name="leafSize">The parameter size.</param>
        public MibParameterWithDevice(MacAddress deviceMacAddress, ushort tpg, ushort subsystemId, MibLeafAddress leafAddress, int leafSize)
        {
            DeviceMacAddress = deviceMacAddress;
            TPG = tpg;
            SubsystemId = subsystemId;
            LeafAddress = leafAddress;
            LeafSize = leafSize;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MibParameterWithDevice"/> struct.
        /// </summary>
        /// <param name="deviceMacAddress">The device MAC address.</param>
        /// <param name="tpg">The Target Page Group.</param>
        /// <param name="subsystemId">The subsystem ID.</param>
        /// <param name="level2">The MIB level 2 component.</param>
        /// <param name="level3">The MIB level 3 component.</param>
        /// <param name="level4">The MIB level 4 component.</param>
        /// <param name="leafSize">The parameter size.</param>
        public MibParameterWithDevice(MacAddress deviceMacAddress, ushort tpg, ushort subsystemId, byte level2, byte level3, byte level4, int leafSize)
        {
            DeviceMacAddress = deviceMacAddress;
            TPG = tpg;
            SubsystemId = subsystemId;
            LeafAddress = new MibLeafAddress(level2, level3, level4);
            LeafSize = leafSize;
        }

        /// <summary>
        /// Returns the device MAC address as a string.
        /// </summary>
        public readonly string GetDeviceMacAddressString() => DeviceMacAddress.ToString();

        /// <summary>
        /// Returns the Target Page Group as a 4-character hex string.
        /// </summary>
        public readonly string GetTPGString() => TPG.ToString("X4");

        /// <summary>
        /// Returns the Subsystem ID as a 4-character hex string.
        /// </summary>
        public readonly string GetSubsystemIdString() => SubsystemId.ToString("X4");

        /// <summary>
        /// Returns the leaf address as a hexadecimal string.
        /// </summary>
        public readonly string GetLeafAddressString() => LeafAddress.ToString();

        /// <summary>
        /// Returns the leaf size as a decimal string of at least 2 digits.
        /// </summary>
        public readonly string GetLeafSizeString() => LeafSize < 10 ? LeafSize.ToString("D2") : LeafSize.ToString();
    }
}
