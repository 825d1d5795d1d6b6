/*
 * Result of asking a factory for an updater. It holds either an updater with an Ok precondition
 * status, or no updater plus the preconditions that were not met. The private constructor leaves
 * these two shapes as the only ones. ReadyForUpdate forwards the status's ReadForUpdate flag.
 */
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class FirmwareUpdaterCreationResult
    {
        public static FirmwareUpdaterCreationResult Ok(IFirmwareUpdater firmwareUpdater)
        {
            return new FirmwareUpdaterCreationResult(Option.Some(firmwareUpdater), ProtocolPreconditionStatus.Ok());
        }

        public static FirmwareUpdaterCreationResult MissingPreconditions(params PreconditionStatusCode[] missingPreconditions)
        {
            return new FirmwareUpdaterCreationResult(Option.None<IFirmwareUpdater>(), new ProtocolPreconditionStatus(missingPreconditions));
        }

        /// <summary>
        /// Copies only the missing codes out of the given status into a new status.
        /// </summary>
        public static FirmwareUpdaterCreationResult MissingPreconditions(ProtocolPreconditionStatus status)
        {
            return MissingPreconditions(status.MissingPreconditions);
        }

        private FirmwareUpdaterCreationResult(Option<IFirmwareUpdater> firmwareUpdater, ProtocolPreconditionStatus preconditionStatus)
        {
            FirmwareUpdater = firmwareUpdater;
            PreconditionStatus = preconditionStatus;
        }

        public Option<IFirmwareUpdater> FirmwareUpdater { get; }
        public ProtocolPreconditionStatus PreconditionStatus { get; }
        public bool ReadyForUpdate => PreconditionStatus.ReadForUpdate;
    }
}
