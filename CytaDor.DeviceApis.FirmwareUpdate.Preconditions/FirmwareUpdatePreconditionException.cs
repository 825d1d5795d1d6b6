/*
 * Defines the exceptions thrown when a firmware update cannot start: an abstract base and concrete
 * types that each build a fixed or formatted message from the value that was not found or did not
 * match. Callers can catch the base type to handle every one of them. Overloads that take wrapper
 * types, such as RegionId and ProductId, chain with this(...) to the int overload, so both forms
 * give the same message text.
 */
using System;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate.Preconditions
{
    /// <summary>
    /// Abstract, with protected constructors, so it is only ever thrown as one of its subclasses.
    /// </summary>
    public abstract class FirmwareUpdatePreconditionException : Exception
    {
        protected FirmwareUpdatePreconditionException(string message) : base(message)
        {
        }

        protected FirmwareUpdatePreconditionException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class NoMatchingDeviceException : FirmwareUpdatePreconditionException
    {
        public NoMatchingDeviceException() : base("Connected headset does not match PID")
        {
        }
    }

    public class InvalidBuildVectorException : FirmwareUpdatePreconditionException
    {
        /// <summary>
        /// Chains with a null inner exception, so InnerException stays null when only the file name
        /// is known.
        /// </summary>
        public InvalidBuildVectorException(string zipFilename) : this(zipFilename, null)
        {
        }

        public InvalidBuildVectorException(string zipFilename, Exception inner) : base($"The specified firmware build vector ({zipFilename}) could not be loaded", inner)
        {
        }
    }

    public class LanguageNotFoundInBuildVectorException : FirmwareUpdatePreconditionException
    {
        public LanguageNotFoundInBuildVectorException(LanguageId languageId) : base($"The language id {languageId} was not found in the build vector")
        {
        }

        /// <summary>
        /// Unlike the LanguageId overload, this message shows both the language name and its id.
        /// </summary>
        public LanguageNotFoundInBuildVectorException(Language language) : base($"The language {language.Name} ({language.Id}) was not found in the build vector")
        {
        }
    }

    public class RegionNotFoundInBuildVectorException : FirmwareUpdatePreconditionException
    {
        public RegionNotFoundInBuildVectorException(int regionId) : base($"The region id {regionId} was not found in the build vector")
        {
        }

        /// <summary>
        /// Forwards region.Value, so the message shows the bare number exactly as the int overload
        /// does.
        /// </summary>
        public RegionNotFoundInBuildVectorException(RegionId region) : this(region.Value)
        {
        }
    }

    public class TargetMismatchException : FirmwareUpdatePreconditionException
    {
        /// <summary>
        /// Used when the device's DFU product id is not known; the message then leaves out the id.
        /// </summary>
        public TargetMismatchException() : base("The target device DFU product id was not found in the build vector")
        {
        }

        public TargetMismatchException(int targetDevicePid) : base($"The target device DFU product id {targetDevicePid} was not found in the build vector")
        {
        }

        /// <summary>
        /// The product id value is an int, so the message prints it in decimal.
        /// </summary>
        public TargetMismatchException(ProductId targetDevicePid) : this(targetDevicePid.Value)
        {
        }
    }

    public class HeadsetNotConnectedException : FirmwareUpdatePreconditionException
    {
        /// <summary>
        /// Chains to the string overload with a default message, so callers can replace the text
        /// and keep the type.
        /// </summary>
        public HeadsetNotConnectedException() : this("No headset connected to dongle")
        {
            
        }
        public HeadsetNotConnectedException(string message) : base(message)
        {
            
        }
    }

    public class OtaNotSupportedException : FirmwareUpdatePreconditionException
    {
        public OtaNotSupportedException() : base("Connected headset does not support over-the-air FW update")
        {
            
        }
    }
}
