/*
 * Provides firmware constraints settings whose constraints XML filename is always null, so no such
 * file is named.
 */
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;

namespace CydaZo.Configuration
{
    internal class DefaultConstraintsConfiguration: IFirmwareConstraintsConfiguration
    {
        public string FwVersionConstraintsXmlFilename { get; } = null;
    }
}
