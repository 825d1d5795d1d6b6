/*
 * Builds the precondition checker for a firmware update, chosen by protocol id, for a device
 * attached over USB or for an over-the-air target. The shorter USB overloads fill in the device's
 * own protocol id and a false docked-headset flag, then reach the four-argument method. The
 * four-argument USB method and the adapter-based over-the-air method first await the resolver's
 * support check; if it throws, the exception reaches the caller and no checker is built. Protocol
 * ids without a matching case get a checker with no preconditions.
 */
using System.Threading.Tasks;

using CytaDor.DeviceApis.FirmwareUpdate.Csr;
using CytaDor.DeviceApis.FirmwareUpdate.CsrOta;
using CytaDor.DeviceApis.FirmwareUpdate.Sitel;

using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    public class ProtocolPreconditionCheckerFactory : IProtocolPreconditionCheckerFactory
    {
        /// <summary>
        /// Not used by the factory itself; it is only passed to the CSR over-the-air checkers and
        /// the Sitel over-the-air checker.
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// Consulted by the four-argument USB method and the adapter-based over-the-air method, but
        /// not by the over-the-air overload that takes no adapter device.
        /// </summary>
        private readonly IFirmwareUpdateProtocolResolver protocolResolver;

        public ProtocolPreconditionCheckerFactory(ILogger logger, IFirmwareUpdateProtocolResolver protocolResolver)
        {
            this.logger = logger;
            this.protocolResolver = protocolResolver;
        }

        public Task<IProtocolPreconditionChecker> CreateUsbPreconditionCheckerAsync(IDevice device)
        {
            // The chain continues through the protocol-id overload, which adds
            // allowNoDockedHeadset = false.
            return CreateUsbPreconditionCheckerAsync(device, device.FirmwareUpdateProtocolId);
        }

        public Task<IProtocolPreconditionChecker> CreateUsbPreconditionCheckerAsync(IDevice device, bool allowNoDockedHeadset)
        {
            return CreateUsbPreconditionCheckerAsync(device, device.FirmwareUpdateProtocolId, allowNoDockedHeadset);
        }

        public Task<IProtocolPreconditionChecker> CreateUsbPreconditionCheckerAsync(IDevice device, FirmwareUpdateProtocolId protocolId)
        {
            return CreateUsbPreconditionCheckerAsync(device, protocolId, false);
        }

        public async Task<IProtocolPreconditionChecker> CreateUsbPreconditionCheckerAsync(
            IDevice device,
            FirmwareUpdateProtocolId protocolId,
            bool allowNoDockedHeadset)
        {
            // Awaited before the switch so that an unsupported protocol stops the call before any
            // checker is constructed.
            await protocolResolver.AssertProtocolIsSupportedAsync(device, protocolId);

            IProtocolPreconditionChecker protocolPreconditionChecker;
            switch (protocolId)
            {
                case FirmwareUpdateProtocolId.CsrDfu:
                    protocolPreconditionChecker = new CsrDfuPreconditionChecker(device);
                    break;
                case FirmwareUpdateProtocolId.SitelDfu:
                    // Only the Sitel DFU checker receives allowNoDockedHeadset; every other case
                    // ignores the flag.
                    protocolPreconditionChecker = new SitelPreconditionChecker(device, allowNoDockedHeadset);
                    break;
                // The three CSR over-the-air transports build the same checker type here.
                case FirmwareUpdateProtocolId.CsrOtaOverUsb:
                    protocolPreconditionChecker = new CsrOtaUsbPreconditionChecker(logger, device);
                    break;
                case FirmwareUpdateProtocolId.CsrOtaOverHid:
                    protocolPreconditionChecker = new CsrOtaUsbPreconditionChecker(logger, device);
                    break;
                case FirmwareUpdateProtocolId.CsrOtaOverBulkUsb:
                    protocolPreconditionChecker = new CsrOtaUsbPreconditionChecker(logger, device);
                    break;
                // Protocols with no case here, including SitelOnHoldUpdateOverHid, get
                // NoPreconditionChecker instead of an error.
                default:
                    protocolPreconditionChecker = new NoPreconditionChecker();
                    break;
            }

            return protocolPreconditionChecker;
        }

        /// <summary>
        /// This overload skips the resolver check and has no adapter device, so
        /// SitelOnHoldUpdateOverHid falls through to the default case. It awaits nothing and
        /// returns a completed task.
        /// </summary>
        public Task<IProtocolPreconditionChecker> CreateOtaPreconditionCheckerAsync(IOtaDevice otaDevice, FirmwareUpdateProtocolId protocolId)
        {
            IProtocolPreconditionChecker protocolPreconditionChecker;

            switch (protocolId)
            {
                case FirmwareUpdateProtocolId.CsrOtaOverUsb:
                    protocolPreconditionChecker = new CsrOtaPreconditionChecker(logger, otaDevice);
                    break;
                case FirmwareUpdateProtocolId.CsrOtaOverHid:
                    protocolPreconditionChecker = new CsrOtaPreconditionChecker(logger, otaDevice);
                    break;
                case FirmwareUpdateProtocolId.CsrOtaOverBulkUsb:
                    protocolPreconditionChecker = new CsrOtaPreconditionChecker(logger, otaDevice);
                    break;
                default:
                    protocolPreconditionChecker = new NoPreconditionChecker();
                    break;
            }

            return Task.FromResult(protocolPreconditionChecker);
        }

        public Task<IProtocolPreconditionChecker> CreateOtaPreconditionCheckerAsync(IDevice device, IOtaDevice otaDevice)
        {
            // Uses the target's protocol id, not the adapter's. For example, a target reporting
            // CsrOtaOverHid gets a CsrOtaPreconditionChecker, whatever the adapter reports.
            return CreateOtaPreconditionCheckerAsync(device, otaDevice, otaDevice.FirmwareUpdateProtocolId);
        }

        /// <inheritdoc />
        public async Task<IProtocolPreconditionChecker> CreateOtaPreconditionCheckerAsync(IDevice dongle, IOtaDevice otaDevice, FirmwareUpdateProtocolId protocolId)
        {
            // The support check receives both the adapter and the target, so a protocol can be
            // rejected because of either one.
            await protocolResolver.AssertOtaProtocolIsSupportedAsync(dongle, otaDevice, protocolId);

            IProtocolPreconditionChecker protocolPreconditionChecker;

            switch (protocolId)
            {
                case FirmwareUpdateProtocolId.CsrOtaOverUsb:
                    protocolPreconditionChecker = new CsrOtaPreconditionChecker(logger, otaDevice);
                    break;
                case FirmwareUpdateProtocolId.CsrOtaOverHid:
                    protocolPreconditionChecker = new CsrOtaPreconditionChecker(logger, otaDevice);
                    break;
                case FirmwareUpdateProtocolId.CsrOtaOverBulkUsb:
                    protocolPreconditionChecker = new CsrOtaPreconditionChecker(logger, otaDevice);
                    break;
                // This is the only case in this factory that passes the adapter device into the
                // checker.
                case FirmwareUpdateProtocolId.SitelOnHoldUpdateOverHid:
                    protocolPreconditionChecker = new SitelOtaPreconditionChecker(logger, dongle, otaDevice);
                    break;
                default:
                    protocolPreconditionChecker = new NoPreconditionChecker();
                    break;
            }

            return protocolPreconditionChecker;
        }
    }
}
