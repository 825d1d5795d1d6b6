/*
 * Returns a new GnpFileService bound to the given protocol interface on each call.
 */
namespace CytaDor.DeviceApis.LanvaRen.Extensions.Files
{
    public class GnpFileServiceFactory : IGnpFileServiceFactory
    {
        public IGnpFileService CreateFileService(IGnProtocol gnProtocol)
        {
            return new GnpFileService(gnProtocol);
        }
    }
}
