/*
 * Defines specific firmware update failures, each a subclass of FirmwareUpdateException whose
 * parameterless constructor passes a fixed error text to the base constructor, so callers can
 * catch either the shared base type or one particular case.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class FirmwareDoesNotMatchDeviceException : FirmwareUpdateException
    {
        public FirmwareDoesNotMatchDeviceException() : base("Error: Firmware file does not match the device")
        {
        }
    }

    public class LanguageNotFoundInBuildVectorException : FirmwareUpdateException
    {
        public LanguageNotFoundInBuildVectorException() : base("Error: Language not found in build vector")
        {
        }
    }

    public class RegionNotFoundInBuildVectorException : FirmwareUpdateException
    {
        public RegionNotFoundInBuildVectorException() : base("Error: Region not found in build vector")
        {
        }
    }

    public class InvalidBuildVectorException : FirmwareUpdateException
    {
        public InvalidBuildVectorException() :
            base("Error: Invalid build vector")
        {
        }

        /// <summary>
        /// Only the XmlException's message text is copied into the new message, after a fixed
        /// prefix; the XmlException itself is not handed to the base constructor.
        /// </summary>
        public InvalidBuildVectorException(System.Xml.XmlException ex) :
            base("BuildVector load exception: " + ex.Message)
        {
        }
    }
}
