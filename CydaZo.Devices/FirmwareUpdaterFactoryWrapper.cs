/*
 * Chooses how to create a firmware updater for a matched device based on its concrete type, then
 * forwards the request to the firmware updater factory. USB and recoverable devices go straight to
 * the factory, and child and OTA devices use the over-the-air factory calls. Hubs are first
 * switched to firmware update mode by the hub service. Device groups are reduced to their
 * preferred device, which is then dispatched again.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb;

namespace CydaZo.Devices
{
    public class FirmwareUpdaterFactoryWrapper : IFirmwareUpdaterFactoryWrapper
    {
        private readonly ILogger logger;
        private readonly IFirmwareUpdaterFactory firmwareUpdaterFactory;
        private readonly IHubService hubService;

        public FirmwareUpdaterFactoryWrapper(
            ILogger logger,
            IFirmwareUpdaterFactory firmwareUpdaterFactory,
            IHubService hubService)
        {
            this.logger = logger;
            this.firmwareUpdaterFactory = firmwareUpdaterFactory;
            this.hubService = hubService;
        }

        public Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(
            MatchingDevice device,
            string firmwareFile,
            FirmwareUpdateProtocolId protocolId)
        {
            // Type patterns are tested in order and the first fitting case wins, so reordering the
            // cases can change which updater a device gets; unlisted types throw.
            switch (device)
            {
                case UsbMatchingDevice usb:
                    return GetUsbDeviceUpdaterAsync(usb, firmwareFile, protocolId);
                case ChildMatchingDevice me:
                    return GetOtaDeviceUpdaterAsync(me, firmwareFile, protocolId);
                case OtaMatchingDevice otaDevice:
                    return GetOtaDeviceUpdaterAsync(otaDevice, firmwareFile, protocolId);
                case RecoverableMatchingDevice recoverDevice:
                    return GetRecoverDeviceUpdaterAsync(recoverDevice, firmwareFile, protocolId);
                case HubMatchingDevice hub:
                    return GetHubUpdaterAsync(hub, firmwareFile, protocolId);
                case DeviceGroup group:
                    return GetUpdaterForDeviceWithMultipleConnections(group, firmwareFile, protocolId);
                default:
                    throw new InvalidOperationException($"Unknown device type: {device.GetType()}");
            }
        }

        /// <summary>
        /// Uses the device's primary protocol when the caller names none.
        /// </summary>
        public Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(MatchingDevice device, string firmwareFile)
        {
            return GetFirmwareUpdaterAsync(device, firmwareFile, device.PrimaryFirmwareUpdateProtocolId);
        }

        private Task<FirmwareUpdaterCreationResult> GetUsbDeviceUpdaterAsync(
            UsbMatchingDevice usb, 
            string firmwareFile,
            FirmwareUpdateProtocolId protocolId)
        {
            return firmwareUpdaterFactory.GetFirmwareUpdaterAsync(usb.UsbDevice, firmwareFile, protocolId);
        }
        
        /// <summary>
        /// Logs every connection type in the group, then sends the preferred device back through
        /// the type switch, so its updater is chosen by that device's own type.
        /// </summary>
        public Task<FirmwareUpdaterCreationResult> GetUpdaterForDeviceWithMultipleConnections(
            DeviceGroup group,
            string firmwareFile,
            FirmwareUpdateProtocolId protocolId)
        {
            string connectionTypeNames = string.Join(", ", @group.Select(d => d.ConnectionType.Name));
            var preferredDevice = @group.GetPreferredDevice();

            string message = $"Device is connected through: {connectionTypeNames}. Performing update using {preferredDevice.ConnectionType}";
            logger.LogDebug(message);

            return GetFirmwareUpdaterAsync(preferredDevice, firmwareFile, protocolId);
        }

        private async Task<FirmwareUpdaterCreationResult> GetHubUpdaterAsync(
            HubMatchingDevice hub, 
            string firmwareFile,
            FirmwareUpdateProtocolId protocolId)
        {
            // The hub must be put into firmware update mode first. The updater is created for the
            // device returned in that mode, not for the attached device passed in.
            var dfuDevice = await hubService.SetHubInDfuModeAsync(hub.AttachedDevice);
            return await firmwareUpdaterFactory.GetFirmwareUpdaterAsync(dfuDevice, firmwareFile, protocolId);
        }

        private Task<FirmwareUpdaterCreationResult> GetOtaDeviceUpdaterAsync(
            ChildMatchingDevice device, 
            string firmwareFile,
            FirmwareUpdateProtocolId protocolId)
        {
            // The update reaches the child device by going through its parent device.
            return firmwareUpdaterFactory.GetOverTheAirFirmwareUpdaterAsync(device.ParentDevice, firmwareFile, device.ChildDevice, protocolId);
        }

        private Task<FirmwareUpdaterCreationResult> GetOtaDeviceUpdaterAsync(
            OtaMatchingDevice directOta,
            string firmwareFile,
            FirmwareUpdateProtocolId protocolId)
        {
            // A directly reachable OTA device has no parent here, so only the device itself is
            // passed.
            return firmwareUpdaterFactory.GetOverTheAirFirmwareUpdaterAsync(firmwareFile, directOta.OtaDevice, protocolId);
        }

        private Task<FirmwareUpdaterCreationResult> GetRecoverDeviceUpdaterAsync(
            RecoverableMatchingDevice recover,
            string firmwareFile,
            FirmwareUpdateProtocolId protocolId)
        {
            return firmwareUpdaterFactory.GetFirmwareUpdaterAsync(recover.RecoverableDevice, firmwareFile, protocolId);
        }
    }
}
