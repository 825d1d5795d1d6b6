using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands;
using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
    /// <summary>
    /// A facade that creates one command object per call. All commands share a single executor
    /// bound to the tool path.
    /// </summary>
    public class VS3KFirmwareUpdate
    {
        private readonly CommandExecutor _executor;

        public VS3KFirmwareUpdate(string executablePath = "VcpSdkCmd.exe")
        {
            _executor = new CommandExecutor(executablePath);
        }

        
        // Port and Device Management

        public async Task<IReadOnlyList<Port>> GetPortsAsync()
        {
            var command = new GetPortsCommand(_executor);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task<LinkStatusResult> CheckLinkStatusAsync(string portId)
        {
            // Uses the HDBT link MIB leaf unless the caller supplies a different parameter.
            return await CheckLinkStatusAsync(portId, MibParameters.HdbtLink).ConfigureAwait(false);
        }

        public async Task<LinkStatusResult> CheckLinkStatusAsync(string portId, MibParameter mibParameter)
        {
            var command = new CheckLinkStatusCommand(_executor, portId, mibParameter);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        // Service Command Methods
        
        public async Task<MacChainQueryResult> GetMacChainAsync(string portId)
        {
            var command = new GetMacChainCommand(_executor, portId);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        public async Task<FirmwareVersion> GetRunningFirmwareVersionAsync(string portId, MacAddress deviceMacAddress)
        {
            var command = new GetRunningFirmwareVersionCommand(_executor, portId, deviceMacAddress);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        public async Task<SerialNumber> GetSerialNumberAsync(string portId, MacAddress deviceMacAddress)
        {
            var command = new GetSerialNumberCommand(_executor, portId, deviceMacAddress);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        /// <summary>
        /// Tries to get the ITE firmware version from the device.
        /// </summary>
        /// <param name="portId">Port port identifier (e.g., "com11", "com14")</param>
        /// <param name="deviceMacAddress">Device MAC address (e.g., "001122334455")</param>
        /// <returns>Whether the query succeeded, and the ITE firmware version (0.0.0 on failure)</returns>
        public async Task<(bool, Version)> TryGetIteFirmwareVersionAsync(string portId, MacAddress deviceMacAddress)
        {
            // Any failure, including tool errors, is swallowed and reported as false with version
            // 0.0.0.
            try
            {
                var command = new GetIteFirmwareVersionCommand(_executor, portId, deviceMacAddress);
                var version = await command.ExecuteAsync().ConfigureAwait(false);
                return (true, version);
            }
            catch
            {
                return (false, new Version(0, 0, 0));
            }
        }

        /// <summary>
        /// Gets the active firmware bank status from the device via MIB 0x01030009.
        /// </summary>
        /// <param name="portId">Port port identifier (e.g., "com11", "com14")</param>
        /// <param name="deviceMacAddress">Device MAC address (e.g., "001122334455")</param>
        /// <returns>Firmware bank information with FCB/SCB status and validity</returns>
        public async Task<FirmwareBankResult> GetFirmwareBankAsync(string portId, MacAddress deviceMacAddress)
        {
            var command = new GetFirmwareBankCommand(_executor, portId, deviceMacAddress);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        /// <summary>
        /// Gets the operation mode (FCM/UCM) from the device via MIB 0x03010301.
        /// </summary>
        /// <param name="portId">Port port identifier (e.g., "com11", "com14")</param>
        /// <param name="deviceMacAddress">Device MAC address (e.g., "001122334455")</param>
        /// <returns>Operation mode information with FCM (Fast Candidate Mode) or UCM (Universal Candidate Mode)</returns>
        public async Task<OperationModeResult> GetOperationModeAsync(string portId, MacAddress deviceMacAddress)
        {
            var command = new GetOperationModeCommand(_executor, portId, deviceMacAddress);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the UPT firmware bank from the device via MIB 0x0103000A.
        /// </summary>
        /// <param name="portId">Port port identifier (e.g., "com11", "com14")</param>
        /// <param name="deviceMacAddress">Device MAC address (e.g., "001122334455")</param>
        /// <returns>UPT firmware bank information</returns>
        public async Task<UptBankResult> GetUptBankAsync(string portId, MacAddress deviceMacAddress)
        {
            var command = new GetUptBankCommand(_executor, portId, deviceMacAddress);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        /// <summary>
        /// Gets the firmware bank information from the device via MIB 0x01040003.
        /// </summary>
        /// <param name="portId">Port port identifier (e.g., "com11", "com14")</param>
        /// <param name="deviceMacAddress">Device MAC address (e.g., "001122334455")</param>
        /// <returns>Firmware bank information for the device's banks</returns>
        public async Task<BankInfoResult> GetBankInfoAsync(string portId, MacAddress deviceMacAddress)
        {
            var command = new GetBankInfoCommand(_executor, portId, deviceMacAddress);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the firmware version of the active UPT bank, looked up in the device's bank information.
        /// </summary>
        /// <param name="portId">Port port identifier (e.g., "com11", "com14")</param>
        /// <param name="deviceMacAddress">Device MAC address (e.g., "001122334455")</param>
        /// <returns>Firmware version information</returns>
        public async Task<FirmwareVersion> GetActiveUptFirmwareVersionAsync(string portId, MacAddress deviceMacAddress)
        {
            var uptBank = await GetUptBankAsync(portId, deviceMacAddress).ConfigureAwait(false);

            // Matches on both bank type and index, so a UPT bank whose index differs from the
            // active bank number is ignored.
            var uptBankInfo = (await GetBankInfoAsync(portId, deviceMacAddress).ConfigureAwait(false)).Banks.FirstOrDefault(b => b.BankType == BankType.UPT && b.BankIndex == uptBank.BankNumber);

            // Throws instead of returning null when the active bank is missing from the bank info.
            return uptBankInfo == null ? throw new InvalidOperationException($"Could not find active UPT bank {uptBank.BankNumber:X2} in bank info for device {deviceMacAddress}") : uptBankInfo.FirmwareVersion;
        }
        
        /// <summary>
        /// Gets the system firmware version: the running firmware version of the target device,
        /// followed by the lower of the active UPT firmware version and the ITE firmware version.
        /// </summary>
        /// <param name="portId">Port port identifier (e.g., "com11", "com14")</param>
        /// <param name="targetDeviceMacAddress">Target device MAC address (e.g., "001122334455")</param>
        /// <param name="corDeviceMacAddress">Center of Room device MAC address, queried for the ITE firmware version</param>
        /// <returns>System firmware version</returns>
        public async Task<string> GetSystemFirmwareVersionAsync(string portId, MacAddress targetDeviceMacAddress, MacAddress corDeviceMacAddress)
        {
            // The queries run one after another because they go through the same port.
            var runningFirmwareVersion = await GetRunningFirmwareVersionAsync(portId, targetDeviceMacAddress).ConfigureAwait(false);
            
            var uptFirmwareVersion = await GetActiveUptFirmwareVersionAsync(portId, targetDeviceMacAddress).ConfigureAwait(false);
            
            // The success flag is ignored, so a failed ITE query yields 0.0.0. Its decimal value
            // is then 0, which makes the final part 0.
            var (iteQueryResult, iteFirmwareVersion) = await TryGetIteFirmwareVersionAsync(portId, corDeviceMacAddress).ConfigureAwait(false);

            var uptVersionDecimal = ToVersionDecimal(
                uptFirmwareVersion.Major,
                uptFirmwareVersion.Minor,
                uptFirmwareVersion.Patch);

            // The ITE decimal uses Build as its third part, while the UPT decimal uses Patch. With
            // only three components set, Build holds the third number.
            var iteVersionDecimal = ToVersionDecimal(
                iteFirmwareVersion.Major,
                iteFirmwareVersion.Minor,
                iteFirmwareVersion.Build);

            // Example: UPT 1.2.3 gives 10203 and ITE 1.1.9 gives 10109, so the minimum is 10109.
            var lowerVersionDecimal = Math.Min(uptVersionDecimal, iteVersionDecimal);

            // Produces something like "2.5.1.10109": the running major.minor.patch followed by the
            // lower decimal.
            return $"{runningFirmwareVersion.Major}.{runningFirmwareVersion.Minor}.{runningFirmwareVersion.Patch}.{lowerVersionDecimal}";
        }

        /// <summary>
        /// Assumes minor and patch stay below 100. Otherwise versions overlap, since 1.0.100 and
        /// 1.1.0 both give 10100.
        /// </summary>
        private static int ToVersionDecimal(int major, int minor, int patch)
            => (major * 10000) + (minor * 100) + patch;
        
        /// <summary>
        /// Performs a fast verification of firmware integrity.
        /// </summary>
        /// <param name="portId">Port port identifier (e.g., "com11", "com14")</param>
        /// <param name="deviceMacAddress">Device MAC address (e.g., "001122334455")</param>
        /// <param name="bankNumber">Bank Number to verify</param>
        public async Task<FastVerifyResult> FastVerifyAsync(string portId, MacAddress deviceMacAddress, byte bankNumber)
        {
            var command = new FastVerifyCommand(_executor, portId, deviceMacAddress, bankNumber);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        /// <summary>
        /// Resets a device using MIB 0x01060004 to apply the programmed changes.
        /// </summary>
        /// <param name="portId">Port port identifier (e.g., "com11", "com14")</param>
        /// <param name="deviceMacAddress">Device MAC address (e.g., "001122334455")</param>
        public async Task<CommandResult> ResetDeviceAsync(string portId, MacAddress deviceMacAddress)
        {
            var command = new ResetDeviceCommand(_executor, portId, deviceMacAddress);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        public async Task<CommandResult> DisableAutoLppfAsync(string portId, MacAddress deviceMacAddress)
        {
            var command = new DisableAutoLppfCommand(_executor, portId, deviceMacAddress);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task<CommandResult> ForceActiveModeAsync(string portId)
        {
            var command = new ForceActiveModeCommand(_executor, portId);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task<CommandResult> EnableIteAccessAsync(string portId, MacAddress deviceMacAddress)
        {
            var command = new EnableIteAccessCommand(_executor, portId, deviceMacAddress);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task<CommandResult> EraseIteEpromAsync(string portId, MacAddress deviceMacAddress)
        {
            var command = new EraseIteEpromCommand(_executor, portId, deviceMacAddress);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        public async Task<CommandResult> BurnIteImageAsync(string portId, MacAddress deviceMacAddress, string iteFirmwarePath)
        {
            var command = new BurnIteImageCommand(_executor, portId, deviceMacAddress, iteFirmwarePath);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        public async Task<CommandResult> VerifyIteImageAsync(string portId, MacAddress deviceMacAddress, string iteFirmwarePath)
        {
            var command = new VerifyIteImageCommand(_executor, portId, deviceMacAddress, iteFirmwarePath);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        public async Task<CommandResult> BurnIteSignatureAsync(string portId, MacAddress deviceMacAddress, string iteFirmwarePath)
        {
            var command = new BurnIteSignatureCommand(_executor, portId, deviceMacAddress, iteFirmwarePath);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        /// <summary>
        /// Erases a firmware bank using the specified bank number.
        /// </summary>
        /// <param name="portId">Port port identifier (e.g., "com8", "com10")</param>
        /// <param name="deviceMacAddress">Device MAC address (e.g., "001122334455")</param>
        /// <param name="bankNumber">Firmware bank number to erase (e.g., 0x00 for FCB, 0x01 for SCB)</param>
        public async Task<CommandResult> EraseBankAsync(string portId, MacAddress deviceMacAddress, byte bankNumber)
        {
            var command = new EraseBankCommand(_executor, portId, deviceMacAddress, bankNumber);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        public async Task<CommandResult> BurnBankAsync(string portId, MacAddress deviceMacAddress, byte bankNumber, string binaryFilePath)
        {
            var command = new BurnBankCommand(_executor, portId, deviceMacAddress, bankNumber, binaryFilePath);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
        
        public async Task<CommandResult> VerifyBankAsync(string portId, MacAddress deviceMacAddress, byte bankNumber, string binaryFilePath)
        {
            var command = new VerifyBankCommand(_executor, portId, deviceMacAddress, bankNumber, binaryFilePath);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }
    }
}
