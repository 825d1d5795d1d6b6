/*
 * Exception whose message embeds the unsatisfied status code, as in "Error: Precondition not
 * satisfied: RegionNotFound".
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class PreconditionsNotSatisfiedException : FirmwareUpdateException
    {
        public PreconditionsNotSatisfiedException(PreconditionStatusCode status) : base($"Error: Precondition not satisfied: {status}")
        {
        }
    }
}
