// ReSharper disable once CheckNamespace

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints
{
    public interface IFirmwareConstraintsConfiguration
    {
        /// <summary>
        /// A non-empty value replaces the default file beside the assembly.
        /// </summary>
        string FwVersionConstraintsXmlFilename { get; }
    }
}
