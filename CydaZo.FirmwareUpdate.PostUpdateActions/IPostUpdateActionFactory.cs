/*
 * Builds, for a given target device, the collection of post-update actions.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;

namespace CydaZo.FirmwareUpdate.PostUpdateActions
{
    public interface IPostUpdateActionFactory
    {
        Task<PostUpdateActionCollection> GetPostUpdateActions(MatchingDevice targetDevice);
    }
}
