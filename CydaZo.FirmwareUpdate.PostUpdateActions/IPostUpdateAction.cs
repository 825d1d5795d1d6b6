/*
 * Describes a named step run after a firmware update. It reports whether it should apply and
 * returns an optional exit code.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.ModelBase;

namespace CydaZo.FirmwareUpdate.PostUpdateActions
{
    public interface IPostUpdateAction
    {
        string Name { get; }

        Task<bool> ShouldBeAppliedAfterUpdate();

        Task<Option<ExitCode>> Run(FirmwareUpdateResult result);
    }
}
