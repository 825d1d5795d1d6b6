/*
 * Produces a file service for a given protocol interface.
 */
namespace CytaDor.DeviceApis.LanvaRen.Extensions.Files
{
    public interface IGnpFileServiceFactory
    {
        IGnpFileService CreateFileService(IGnProtocol gnProtocol);
    }
}
