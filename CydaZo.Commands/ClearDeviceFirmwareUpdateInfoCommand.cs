/*
 * Deletes every added device firmware update info file through the injected store and reports how
 * many were removed. Invoke ignores its settings, prints the DeletedFiles count from the Clear
 * result, and returns Success.
 */
using CytaDor.CommandLineParser;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using FirmwareUpdateInfo = CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using System;

namespace CydaZo.Commands
{
    [CommandInfo("Remove all added device firmware update info.")]
    public class ClearDeviceFirmwareUpdateInfoCommand : Command<ExitCode, ClearDeviceFirmwareUpdateInfoCommandSettings>
    {
        private readonly FirmwareUpdateInfo.IDeviceInfoStore deviceInfoStore;

        public ClearDeviceFirmwareUpdateInfoCommand(FirmwareUpdateInfo.IDeviceInfoStore deviceInfoStore)
        {
            this.deviceInfoStore = deviceInfoStore;
        }

        public override ExitCode Invoke(ClearDeviceFirmwareUpdateInfoCommandSettings settings)
        {
            var result = deviceInfoStore.Clear();
            // Console.Write adds no trailing newline after the message.
            Console.Write($"Removed {result.DeletedFiles} device firmware update info files.");
            return ExitCode.Success;
        }
    }
}
