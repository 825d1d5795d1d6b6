/*
 * Builds a firmware updater for a device and a firmware file, choosing the implementation from a
 * protocol id and returning it inside a FirmwareUpdaterCreationResult. The USB, over-the-air and
 * recoverable paths validate arguments, run a precondition checker merged with checks on the
 * firmware file, and return a MissingPreconditions result instead of throwing when the device is
 * not ready. The USB and adapter-based over-the-air paths then ask the protocol resolver to
 * confirm the protocol. Each of these paths constructs the updater, initializes it when it is
 * IInitializable, and wraps it in Ok. A Sitel updater may be swapped for a bootloader-and-firmware
 * updater, and the overload that takes a dfuModeAction skips every check.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    using CytaDor.DeviceApis.DeviceAbstractions;
    using CytaDor.DeviceApis.FirmwareUpdate.Conexant;
    using CytaDor.DeviceApis.FirmwareUpdate.CphAdvance;
    using CytaDor.DeviceApis.FirmwareUpdate.Csr;
    using CytaDor.DeviceApis.FirmwareUpdate.CsrOta;
    using CytaDor.DeviceApis.FirmwareUpdate.GnpFile;
    using CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.Preconditions;
    using CytaDor.DeviceApis.FirmwareUpdate.QualcommHid;
    using CytaDor.DeviceApis.FirmwareUpdate.Sitel;
    using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
    using CytaDor.DeviceApis.LanvaRen.Extensions.Files;
    using CytaDor.DeviceApis.ModelBase;
    using CytaDor.DeviceApis.UsbDeviceScanning;
    using CytaDor.DeviceApis.UsbDeviceInformation;
    using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb;
    using CytaDor.DeviceApis.LanvaRen;
    using CytaDor.DeviceApis.FwBuildVectorReader;

    /// <summary>
    /// Holds only readonly collaborators set once in the constructor, so every creation call shares
    /// them and keeps no state of its own between calls.
    /// </summary>
    public class FirmwareUpdaterFactory : IFirmwareUpdaterFactory
    {
        /// <summary>
        /// Stored as the non-generic ILogger even though the constructor takes
        /// ILogger&lt;IFirmwareUpdater&gt;; the same logger is handed to every updater and
        /// precondition checker created here.
        /// </summary>
        private readonly ILogger logger;
        private readonly IUsbDeviceScannerFactory deviceScannerFactory;
        private readonly ConexantFirmwareUpdaterFactory conexantFirmwareUpdaterFactory;
        private readonly IDeviceFwuInfoRepository fwuInfoRepository;
        private readonly IUsbService usbService;
        private readonly IGnpFileServiceFactory gnpFileServiceFactory;
        private readonly IFwuTaskFactory fwuTaskFactory;
        private readonly IFirmwareUpdateProtocolResolver protocolResolver;
        private readonly IProtocolPreconditionCheckerFactory preconditionCheckerFactory;
        /// <summary>
        /// Shared by reference into BulkUsbConfiguration and CsrOtaConfiguration, so those updaters
        /// wait for device reboots through this one instance.
        /// </summary>
        private readonly DeviceRebootAwaiter deviceRebootAwaiter;

        /// <summary>
        /// Dependencies are stored without null checks, so a null one surfaces only when a creation
        /// path actually uses it.
        /// </summary>
        public FirmwareUpdaterFactory(
            ILogger<IFirmwareUpdater> logger,
            IUsbDeviceScannerFactory deviceScannerFactory,
            ConexantFirmwareUpdaterFactory conexantFirmwareUpdaterFactory,
            IDeviceFwuInfoRepository fwuInfoRepository,
            IUsbService usbService,
            IGnpFileServiceFactory gnpFileServiceFactory,
            IFwuTaskFactory fwuTaskFactory,
            IFirmwareUpdateProtocolResolver protocolResolver,
            IProtocolPreconditionCheckerFactory preconditionCheckerFactory,
            DeviceRebootAwaiter deviceRebootAwaiter)
        {
            this.logger = logger;
            this.deviceScannerFactory = deviceScannerFactory;
            this.conexantFirmwareUpdaterFactory = conexantFirmwareUpdaterFactory;
            this.fwuInfoRepository = fwuInfoRepository;
            this.usbService = usbService;
            this.gnpFileServiceFactory = gnpFileServiceFactory;
            this.fwuTaskFactory = fwuTaskFactory;
            this.protocolResolver = protocolResolver;
            this.preconditionCheckerFactory = preconditionCheckerFactory;
            this.deviceRebootAwaiter = deviceRebootAwaiter;
        }

        /// <summary>
        /// Convenience overload that keeps the docked-headset requirement by passing
        /// allowNoDockedHeadset as false.
        /// </summary>
        public Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(IDevice targetDevice, string firmwareFilename,
            FirmwareUpdateProtocolId protocolId) => GetFirmwareUpdaterAsync(targetDevice, firmwareFilename, protocolId, false);

        /// <summary>
        /// Order matters: preconditions are checked first and reported as a result, and only then
        /// is protocol support asserted, which throws instead of returning a result.
        /// </summary>
        public async Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(IDevice targetDevice, string firmwareFilename, FirmwareUpdateProtocolId protocolId, bool allowNoDockedHeadset)
        {
            if (targetDevice == null)
            {
                throw new ArgumentNullException(nameof(targetDevice));
            }

            if (firmwareFilename == null)
            {
                throw new ArgumentNullException(nameof(firmwareFilename));
            }

            // The checker is created for the requested protocol and the headset flag, so relaxing
            // the headset requirement also affects the precondition check and not only the
            // updater.
            var preconditionChecker = await preconditionCheckerFactory.CreateUsbPreconditionCheckerAsync(targetDevice, protocolId, allowNoDockedHeadset);

            var preconditionStatus = await CheckFirmwareUpdatePreconditions(targetDevice, preconditionChecker, firmwareFilename);
            // A device that is not ready yields a result rather than an exception, and no protocol
            // support check has been made at this point.
            if (!preconditionStatus.ReadForUpdate)
            {
                return FirmwareUpdaterCreationResult.MissingPreconditions(preconditionStatus);
            }

            // Throws FirmwareUpdateProtocolException when unsupported; Sitel is accepted if the
            // device reports SitelLegacy, and a device that NACKs the protocol query accepts only
            // Csr or its own FirmwareUpdateProtocolId.
            await this.protocolResolver.AssertProtocolIsSupportedAsync(targetDevice, protocolId);

            // The three Csr over-the-air ids on a USB device are diverted. The call passes the
            // device's own FirmwareUpdateModeProductId and FirmwareUpdateProtocolId instead of
            // protocolId, so the Csr variant built follows what the device reports.
            // AllowNoDockedHeadset is never set on that branch.
            if (protocolId == FirmwareUpdateProtocolId.CsrOta || protocolId == FirmwareUpdateProtocolId.CsrVirtuosoWaspBBClient
                || protocolId == FirmwareUpdateProtocolId.CsrVirtuosoWaspNBClient)
            {
                return await GetUsbOverTheAirFirmwareUpdaterAsync(targetDevice, firmwareFilename, targetDevice.FirmwareUpdateModeProductId, targetDevice.FirmwareUpdateProtocolId);
            }

            IFirmwareUpdater iFwu;
            // GnpFile, MxUvc and BulkUsb can be built only on this path; the IRecoverableDevice
            // overload below rejects them.
            switch (protocolId)
            {
                case FirmwareUpdateProtocolId.Csr:
                    iFwu = new CsrFirmwareUpdater(this.logger, this.usbService, targetDevice, firmwareFilename);
                    break;

                case FirmwareUpdateProtocolId.Sitel:
                    // May return a SitelBootloaderAndFirmwareUpdater instead of a plain
                    // SitelFirmwareUpdater, depending on the device's firmware version and the
                    // build vector.
                    iFwu = await CreateSitelUpdater(targetDevice, firmwareFilename, allowNoDockedHeadset);
                    break;

                case FirmwareUpdateProtocolId.Conexant:
                    iFwu = this.conexantFirmwareUpdaterFactory.Create(targetDevice, firmwareFilename);
                    break;

                case FirmwareUpdateProtocolId.CphAdvance:
                    iFwu = new CphAdvanceFirmwareUpdater(this.logger, this.usbService, this.deviceScannerFactory, targetDevice, firmwareFilename);
                    break;

                case FirmwareUpdateProtocolId.GnpFile:
                    iFwu = new GnpFileFirmwareUpdater(this.logger, targetDevice, firmwareFilename, this.gnpFileServiceFactory, this.deviceScannerFactory, this.fwuTaskFactory);
                    break;

                case FirmwareUpdateProtocolId.Qualcomm:
                    iFwu = new QualcommHidFirmwareUpdater(this.logger, this.usbService, this.deviceScannerFactory, targetDevice, firmwareFilename);
                    break;

                case FirmwareUpdateProtocolId.MxUvc:
                    iFwu = new CytaDor.DeviceApis.FirmwareUpdate.MxUvc.MxUvcFirmwareUpdater(this.logger, targetDevice, firmwareFilename);
                    break;

                case FirmwareUpdateProtocolId.BulkUsb:
                    iFwu = new BulkUsbFirmwareUpdater(logger, firmwareFilename, targetDevice, new BulkUsbConfiguration(deviceRebootAwaiter));
                    break;

                default:
                    // Any id without a case, including SitelOta and unknown values, throws here
                    // rather than returning a failed result.
                    throw new UpdateProtocolNotSupportedOnConnectionException();
            }
            // Set after construction so that it also reaches the bootloader-and-firmware
            // replacement, which CreateSitelUpdater builds without the flag.
            iFwu.AllowNoDockedHeadset = allowNoDockedHeadset;

            if (iFwu is IInitializable initializable)
            {
                await initializable.InitializeAsync();
            }

            return FirmwareUpdaterCreationResult.Ok(iFwu);
        }

        /// <summary>
        /// Creates a Sitel firmware updater.
        /// </summary>
        /// <param name="targetDevice">The device on which the firmware update is to be performed.</param>
        /// <param name="firmwareFilename">MUST be a build vector zip file.</param>
        /// <param name="allowNoDockedHeadset">Whether the check for a headset should be disabled.</param>
        private async Task<IFirmwareUpdater> CreateSitelUpdater(IDevice targetDevice, string firmwareFilename, bool allowNoDockedHeadset)
        {
            // Variant for connected devices; the IRecoverableDevice variant further down chooses
            // between the two updaters by a different rule.
            var sitelUpdater = new SitelFirmwareUpdater(this.logger, this.usbService, this.deviceScannerFactory, this.fwuInfoRepository, targetDevice, firmwareFilename);
            sitelUpdater.AllowNoDockedHeadset = allowNoDockedHeadset;

            // The precondition status and the build vector values read below are taken from this
            // initialized updater.
            await sitelUpdater.InitializeAsync();

            // If any update can be performed on the device, and the headset's bootloader version is low enough so that a re-bootload is required,
            // then create a SitelBootloaderAndFirmwareUpdater that performs the necessary steps.

            var tempSkipSubtargetUpdateIfUpToDate = sitelUpdater.SkipSubtargetUpdateIfUpToDate;
            // Forced to true only for the status query and then restored, so the caller's setting
            // survives; for example, a false value is true during GetPreconditionStatusAsync and
            // false again afterwards.
            sitelUpdater.SkipSubtargetUpdateIfUpToDate = true;
            var sitelPreconditionStatus = await sitelUpdater.GetPreconditionStatusAsync();
            sitelUpdater.SkipSubtargetUpdateIfUpToDate = tempSkipSubtargetUpdateIfUpToDate;

            // Both Ok and ApDfuUpdateMismatch count as updatable here, so a mismatch still allows
            // the bootloader path to be chosen.
            if (sitelPreconditionStatus == PreconditionStatusCode.Ok ||
                sitelPreconditionStatus == PreconditionStatusCode.ApDfuUpdateMismatch)
            {
                // All four must hold: a threshold exists, the device version is strictly below it,
                // and both loader lists are non-empty. With a threshold of 2.0, a device at 1.5
                // gets the replacement, while a device at exactly 2.0 keeps the plain updater.
                if (sitelUpdater.BuildVectorInfo.BootloaderUpdateThresholdVersion != null &&
                    sitelUpdater.DeviceFirmwareVersion < sitelUpdater.BuildVectorInfo.BootloaderUpdateThresholdVersion &&
                    sitelUpdater.BuildVectorInfo.GetBootloaderLoaders().Any() && sitelUpdater.BuildVectorInfo.GetBootloaders().Any())
                {
                    // The plain updater is disposed because the caller only ever receives the
                    // replacement.
                    sitelUpdater.Dispose();
                    // The replacement gets none of the plain updater's settings; the caller
                    // applies AllowNoDockedHeadset to it afterwards.
                    return new SitelBootloaderAndFirmwareUpdater(this.logger, this.usbService, targetDevice, firmwareFilename);
                }
            }

            return sitelUpdater;
        }

        /// <summary>
        /// Path for a device reached through a USB-to-wireless adapter: arguments, then
        /// preconditions, then the adapter's protocol support, then the DFU product id match.
        /// </summary>
        public async Task<FirmwareUpdaterCreationResult> GetOverTheAirFirmwareUpdaterAsync(
            IDevice usbToWirelessAdapterDevice,
            string firmwareFilename,
            IOtaDevice targetDevice,
            FirmwareUpdateProtocolId protocolId)
        {
            if (usbToWirelessAdapterDevice == null)
            {
                throw new ArgumentNullException(nameof(usbToWirelessAdapterDevice));
            }

            if (firmwareFilename == null)
            {
                throw new ArgumentNullException(nameof(firmwareFilename));
            }

            if (targetDevice == null)
            {
                throw new ArgumentNullException(nameof(targetDevice));
            }

            // The checker is built from both the adapter and the target, so it can assess the
            // target as seen through the adapter.
            var preconditionChecker = await preconditionCheckerFactory.CreateOtaPreconditionCheckerAsync(usbToWirelessAdapterDevice, targetDevice, protocolId);

            var preconditionStatus = await CheckFirmwareUpdatePreconditions(targetDevice, preconditionChecker, firmwareFilename);
            if (!preconditionStatus.ReadForUpdate)
            {
                return FirmwareUpdaterCreationResult.MissingPreconditions(preconditionStatus);
            }

            // Throws OtaNotSupportedException when the adapter reports no over-the-air protocol
            // for the target, and FirmwareUpdateProtocolException when the reported protocol
            // differs from protocolId.
            await this.protocolResolver.AssertOtaProtocolIsSupportedAsync(usbToWirelessAdapterDevice, targetDevice, protocolId);

            var dfuPid = targetDevice.FirmwareUpdateModeProductId;
            // The adapter is asked for the DFU product id at the target's primary GNP address; a
            // value different from the target's own FirmwareUpdateModeProductId means the adapter
            // is talking to another product, so NoMatchingDeviceException is thrown.
            var wirelessDfuPid = await usbToWirelessAdapterDevice.GetDfuPidAsync(targetDevice.PrimaryGnpAddress);

            if (dfuPid != wirelessDfuPid)
            {
                throw new NoMatchingDeviceException();
            }

            IFirmwareUpdater iFwu;

            // The three Csr ids build the same updater; the variant reaches CsrOtaConfiguration
            // through targetDevice.FirmwareUpdateProtocolId, not through protocolId.
            switch (protocolId)
            {
                case FirmwareUpdateProtocolId.CsrOta:
                    iFwu = CreateCsrOtaFirmwareUpdater(firmwareFilename, targetDevice);
                    break;
                case FirmwareUpdateProtocolId.CsrVirtuosoWaspBBClient:
                    iFwu = CreateCsrOtaFirmwareUpdater(firmwareFilename, targetDevice);
                    break;
                case FirmwareUpdateProtocolId.CsrVirtuosoWaspNBClient:
                    iFwu = CreateCsrOtaFirmwareUpdater(firmwareFilename, targetDevice);
                    break;
                case FirmwareUpdateProtocolId.SitelOta:
                    // SitelOta can be built only here, and it talks to the target through the
                    // adapter device.
                    iFwu = new SitelOtaFirmwareUpdater(this.logger, usbToWirelessAdapterDevice, firmwareFilename, targetDevice);
                    break;
                default:
                    throw new UpdateProtocolNotSupportedOnConnectionException();
            }

            // Unlike the USB path, AllowNoDockedHeadset is never set on over-the-air updaters.
            if (iFwu is IInitializable initializable)
            {
                await initializable.InitializeAsync();
            }

            return FirmwareUpdaterCreationResult.Ok(iFwu);
        }

        /// <summary>
        /// Path for an over-the-air device connected directly: there is no protocol support
        /// assertion, only preconditions and the DFU product id match.
        /// </summary>
        public async Task<FirmwareUpdaterCreationResult> GetOverTheAirFirmwareUpdaterAsync(
            string firmwareFilename,
            IOtaDevice targetDevice,
            FirmwareUpdateProtocolId protocolId)
        {
            if (firmwareFilename == null)
            {
                throw new ArgumentNullException(nameof(firmwareFilename));
            }

            if (targetDevice == null)
            {
                throw new ArgumentNullException(nameof(targetDevice));
            }

           var preconditionChecker = await preconditionCheckerFactory.CreateOtaPreconditionCheckerAsync(targetDevice, protocolId);

            var preconditionStatus = await CheckFirmwareUpdatePreconditions(targetDevice, preconditionChecker, firmwareFilename);
            if (!preconditionStatus.ReadForUpdate)
            {
                return FirmwareUpdaterCreationResult.MissingPreconditions(preconditionStatus);
            }

            var dfuPid = targetDevice.FirmwareUpdateModeProductId;
            // The DFU product id is queried from the target itself, since there is no adapter to
            // relay it.
            var wirelessDfuPid = await targetDevice.GetDfuPidAsync();

            if (dfuPid != wirelessDfuPid)
            {
                throw new NoMatchingDeviceException();
            }

            CsrOtaFirmwareUpdater iFwu;
            switch (protocolId)
            {
                case FirmwareUpdateProtocolId.CsrOta:
                    iFwu = CreateCsrOtaFirmwareUpdater(firmwareFilename, targetDevice);
                    break;
                case FirmwareUpdateProtocolId.CsrVirtuosoWaspBBClient:
                    iFwu = CreateCsrOtaFirmwareUpdater(firmwareFilename, targetDevice);
                    break;
                case FirmwareUpdateProtocolId.CsrVirtuosoWaspNBClient:
                    iFwu = CreateCsrOtaFirmwareUpdater(firmwareFilename, targetDevice);
                    break;

                default:
                    // This path reports unsupported ids with FirmwareUpdateProtocolException,
                    // while the adapter path uses UpdateProtocolNotSupportedOnConnectionException.
                    throw new FirmwareUpdateProtocolException("Unsupported firmware update protocol for directly connected OTA devices");
            }

            // The cast is not guarded by a pattern test, so an updater that is not IInitializable
            // would raise InvalidCastException here.
            await ((IInitializable) iFwu).InitializeAsync();

            return FirmwareUpdaterCreationResult.Ok(iFwu);
        }

        /// <summary>
        /// Each call creates a fresh CsrOtaPreconditionChecker bound to the target, and the
        /// configuration carries the target's reported protocol id and the shared reboot awaiter.
        /// </summary>
        private CsrOtaFirmwareUpdater CreateCsrOtaFirmwareUpdater(string firmwareFilename, IOtaDevice targetDevice)
        {
            var csrOtaPreconditionChecker = new CsrOtaPreconditionChecker(this.logger, targetDevice);
            return new CsrOtaFirmwareUpdater(
                logger,
                csrOtaPreconditionChecker,
                firmwareFilename,
                targetDevice,
                new CsrOtaConfiguration(deviceRebootAwaiter, targetDevice.FirmwareUpdateProtocolId));
        }

        /// <summary>
        /// Reached only from the USB path. The device is cast to IOtaDevice, which throws
        /// InvalidCastException if it does not implement that interface, and it is asked for its
        /// own over-the-air protocols.
        /// </summary>
        private async Task<FirmwareUpdaterCreationResult> GetUsbOverTheAirFirmwareUpdaterAsync(IDevice device, string firmwareFilename,
            ProductId targetProductId, FirmwareUpdateProtocolId protocolId)
        {
            var protocols = await device.GetSupportedFirmwareUpdateProtocolsOverTheAirAsync((IOtaDevice)device);

            // A device that reports no over-the-air protocol is rejected with
            // OtaNotSupportedException before the product id is queried.
            if (!protocols.TryGet(out var otaProtocol))
            {
                throw new OtaNotSupportedException();
            }

            // targetProductId comes from the caller as the device's FirmwareUpdateModeProductId
            // and must equal the DFU product id the device reports now.
            var dfuPid = await device.GetDfuPidAsync();
            if (targetProductId != dfuPid)
            {
                throw new NoMatchingDeviceException();
            }

            CsrOtaFirmwareUpdater iFwu;
            // protocolId here is the device's own FirmwareUpdateProtocolId passed in by the
            // caller, so a device reporting any non-Csr protocol ends in the default case.
            switch (protocolId)
            {
                case FirmwareUpdateProtocolId.CsrOta:
                    iFwu = CreateCsrOtaFirmwareUpdater(firmwareFilename, (IOtaDevice)device);
                    break;
                case FirmwareUpdateProtocolId.CsrVirtuosoWaspBBClient:
                    iFwu = CreateCsrOtaFirmwareUpdater(firmwareFilename, (IOtaDevice)device);
                    break;
                case FirmwareUpdateProtocolId.CsrVirtuosoWaspNBClient:
                    iFwu = CreateCsrOtaFirmwareUpdater(firmwareFilename, (IOtaDevice)device);
                    break;

                default:
                    throw new FirmwareUpdateProtocolException("Unsupported firmware update protocol for USB over-the-air devices");
            }

            await ((IInitializable)iFwu).InitializeAsync();

            return FirmwareUpdaterCreationResult.Ok(iFwu);
        }

        /// <summary>
        /// Convenience overload for recoverable devices that keeps the docked-headset requirement.
        /// </summary>
        public Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(IRecoverableDevice targetDevice, string firmwareFilename,
            FirmwareUpdateProtocolId protocolId) => GetFirmwareUpdaterAsync(targetDevice, firmwareFilename, protocolId, false);

        /// <summary>
        /// Recovery path: there is no protocol resolver call, and it supports only Csr, Sitel,
        /// Conexant, CphAdvance and Qualcomm.
        /// </summary>
        public async Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(IRecoverableDevice targetDevice, string firmwareFilename, FirmwareUpdateProtocolId protocolId, bool allowNoDockedHeadset)
        {
            if (targetDevice == null)
            {
                throw new ArgumentNullException(nameof(targetDevice));
            }

            if (firmwareFilename == null)
            {
                throw new ArgumentNullException(nameof(firmwareFilename));
            }

            // Standard checks come from NoPreconditionChecker instead of the factory, while the
            // firmware file and build vector checks still run.
            var preconditionStatus =
                await CheckFirmwareUpdatePreconditions(targetDevice, new NoPreconditionChecker(), firmwareFilename);
            if (!preconditionStatus.ReadForUpdate)
            {
                return FirmwareUpdaterCreationResult.MissingPreconditions(preconditionStatus);
            }

            IFirmwareUpdater iFwu;
            switch (protocolId)
            {
                case FirmwareUpdateProtocolId.Csr:
                    iFwu = new CsrFirmwareUpdater(logger, this.usbService, targetDevice, firmwareFilename);
                    break;

                case FirmwareUpdateProtocolId.Sitel:
                    // The two-argument overload passes false, so the Sitel updater is built
                    // without the headset relaxation; the flag is applied to whatever it returns a
                    // few lines below.
                    iFwu = await CreateSitelUpdater(targetDevice, firmwareFilename);
                    break;

                case FirmwareUpdateProtocolId.Conexant:
                    iFwu = this.conexantFirmwareUpdaterFactory.Create(targetDevice, firmwareFilename);
                    break;

                case FirmwareUpdateProtocolId.CphAdvance:
                    iFwu = new CphAdvanceFirmwareUpdater(this.logger, this.usbService, this.deviceScannerFactory, targetDevice, firmwareFilename);
                    break;

                case FirmwareUpdateProtocolId.Qualcomm:
                    iFwu = new QualcommHidFirmwareUpdater(logger, this.usbService, this.deviceScannerFactory, targetDevice, firmwareFilename);
                    break;

                default:
                    throw new UpdateProtocolNotSupportedOnConnectionException();
            }
            iFwu.AllowNoDockedHeadset = allowNoDockedHeadset;

            if (iFwu is IInitializable initializable)
            {
                await initializable.InitializeAsync();
            }

            return FirmwareUpdaterCreationResult.Ok(iFwu);
        }

        /// <summary>
        /// Creates a Sitel firmware updater.
        /// </summary>
        /// <param name="targetDevice">The device on which the firmware update is to be performed.</param>
        /// <param name="firmwareFilename">MUST be a build vector zip file.</param>
        private async Task<IFirmwareUpdater> CreateSitelUpdater(IRecoverableDevice targetDevice, string firmwareFilename) =>
            await CreateSitelUpdater(targetDevice, firmwareFilename, false);

        /// <summary>
        /// Creates a Sitel firmware updater.
        /// </summary>
        /// <param name="targetDevice">The device on which the firmware update is to be performed.</param>
        /// <param name="firmwareFilename">MUST be a build vector zip file.</param>
        /// <param name="allowNoDockedHeadset">Whether the check for a headset should be disabled.</param>
        private async Task<IFirmwareUpdater> CreateSitelUpdater(IRecoverableDevice targetDevice, string firmwareFilename, bool allowNoDockedHeadset)
        {
            // Recoverable-device variant; it does not toggle SkipSubtargetUpdateIfUpToDate and
            // does not compare firmware versions.
            var sitelUpdater = new SitelFirmwareUpdater(this.logger, this.usbService, this.deviceScannerFactory, this.fwuInfoRepository, targetDevice, firmwareFilename);
            sitelUpdater.AllowNoDockedHeadset = allowNoDockedHeadset;

            await sitelUpdater.InitializeAsync();

            // Only Ok qualifies here, so ApDfuUpdateMismatch keeps the plain updater, unlike the
            // connected-device variant.
            var sitelPreconditionStatus = await sitelUpdater.GetPreconditionStatusAsync();
            // The switch depends on a non-zero BootloaderLoaderPid and non-empty loader lists, so
            // any ready device gets the bootloader path whenever the build vector carries loaders.
            if (sitelPreconditionStatus == PreconditionStatusCode.Ok &&
                    sitelUpdater.BuildVectorInfo.BootloaderLoaderPid != 0 &&
                    sitelUpdater.BuildVectorInfo.GetBootloaderLoaders().Any() && sitelUpdater.BuildVectorInfo.GetBootloaders().Any())
            {
                sitelUpdater.Dispose();
                return new SitelBootloaderAndFirmwareUpdater(this.logger, this.usbService, targetDevice, firmwareFilename);
            }

            return sitelUpdater;
        }

        /// <summary>
        /// Builds directly from the device's own protocol: there are no precondition checks, no
        /// protocol assertion, no initialization and no headset flag, and a completed task is
        /// returned.
        /// </summary>
        public Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(IDevice targetDevice, string firmwareFilename, Action dfuModeAction)
        {
            if (targetDevice == null)
            {
                throw new ArgumentNullException(nameof(targetDevice));
            }

            if (firmwareFilename == null)
            {
                throw new ArgumentNullException(nameof(firmwareFilename));
            }

            IFirmwareUpdater iFwu;
            // Only Csr and CphAdvance accept a dfuModeAction; every other protocol throws.
            switch (targetDevice.FirmwareUpdateProtocolId)
            {
                case FirmwareUpdateProtocolId.Csr:
                    iFwu = new CsrFirmwareUpdater(this.logger, this.usbService, targetDevice, firmwareFilename, dfuModeAction);
                    break;
                case FirmwareUpdateProtocolId.CphAdvance:
                    iFwu = new CphAdvanceFirmwareUpdater(this.logger, this.usbService, this.deviceScannerFactory, targetDevice, firmwareFilename, dfuModeAction);
                    break;
                default:
                    throw new UpdateProtocolNotSupportedOnConnectionException();
            }

            return Task.FromResult(FirmwareUpdaterCreationResult.Ok(iFwu));
        }

        /// <summary>
        /// Checks the precondtions for a firmware update: whether the headset is docked, whether AP-MB versions match
        /// etc. Also verifies whether the firmware file exists and whether its build vector supports the device's
        /// firmware update product id.
        /// </summary>
        /// <param name="device">The device on which the update is to be performed.</param>
        /// <param name="preconditionChecker">Used to validate standard preconditions.</param>
        /// <param name="firmwareFilename">The path to the firmware update file.</param>
        private async Task<ProtocolPreconditionStatus> CheckFirmwareUpdatePreconditions(IFwuDevice device, IProtocolPreconditionChecker preconditionChecker, string firmwareFilename)
        {
            // The standard checks run before the file checks, and both always run, so the result
            // lists every problem found rather than the first one.
            var standardPreconditionStatus = await preconditionChecker.CheckFirmwareUpdatePreconditionsAsync();

            var firmwareFileStatus = this.CheckFirmwareFile(device, firmwareFilename);

            // Callers decide on the merged status through ReadForUpdate, so a file problem alone
            // is enough to return MissingPreconditions.
            return standardPreconditionStatus.Merge(firmwareFileStatus);
        }

        /// <summary>
        /// Checks the firmware file precondition.
        /// </summary>
        /// <param name="device">The device on which the firmware update is to be performed.</param>
        /// <param name="firmwareFilename">The build vector file supplied by the integrator.</param>
        private IEnumerable<PreconditionStatusCode> CheckFirmwareFile(IFwuDevice device, string firmwareFilename)
        {
            // An empty list means the file passed.
            var result = new List<PreconditionStatusCode>();

            // The specified firmware file does not exist.
            if (!File.Exists(firmwareFilename))
            {
                // Checking continues after this, so a missing file whose name ends in .zip still
                // goes through the build vector check.
                result.Add(PreconditionStatusCode.FirmwareFileNotFound);
            }

            // Check build vector file
            if (firmwareFilename.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                // The match is case-insensitive, so "FW.ZIP" is checked as well; files with other
                // extensions get only the existence check.
                result.AddRange(this.CheckBuildVector(device, firmwareFilename));
            }

            return result;
        }

        /// <summary>
        /// Checks the build vector precondition.
        /// </summary>
        /// <param name="device">The device on which the firmware update is to be performed.</param>
        /// <param name="firmwareFilename">The build vector file supplied by the integrator.</param>
        /// <returns>A collection of update statuses.</returns>
        private IEnumerable<PreconditionStatusCode> CheckBuildVector(IFwuDevice device, string firmwareFilename)
        {
            var result = new List<PreconditionStatusCode>();

            try
            {
                // Any exception while loading or querying the build vector is reported as
                // IncorrectBvFile, so an unreadable archive and a malformed one look the same.
                var bvReader = BuildVectorReader.Load(firmwareFilename);

                if (!bvReader.IsUsbPidSupported(device.FirmwareUpdateModeProductId))
                {
                    // Added when the build vector does not list the device's
                    // FirmwareUpdateModeProductId, which is the id the device uses in update mode.
                    result.Add(PreconditionStatusCode.ProductCodeNotSupported);
                }
            }
            catch (Exception)
            {
                result.Add(PreconditionStatusCode.IncorrectBvFile);
            }

            return result;
        }
    }
}
