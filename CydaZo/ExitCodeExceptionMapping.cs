/*
 * Translates an exception raised during an update run into the process exit code. Each listed
 * exception type maps to one fixed code through a type-pattern switch. A
 * PreconditionNotSatisfiedException is handed to MissingPreconditionExitCodeMapping with its
 * missing precondition. Any other exception, or a null argument, yields UnknownError.
 */
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CytaDor.DeviceApis.FirmwareUpdate.Preconditions;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using CydaZo.Logging;

namespace CydaZo
{
	internal static class ExitCodeExceptionMapping
	{
		public static ExitCode GetExitCode(System.Exception ex)
		{
			// The first matching case wins, and C# rejects a case that an earlier case already
			// covers. A derived exception type therefore has to be listed before its base type.
			switch (ex)
			{
				case ConflictingArgumentsException _:
					return ExitCode.InvalidArguments;
				case DeviceInfoNotFoundException _:
					return ExitCode.DeviceInfoXmlFileNotFound;
				case DeviceInfoFormatException _:
					return ExitCode.DeviceInfoXmlFileSyntaxError;
				case CannotOpenFirmwareFileException _:
					return ExitCode.CannotOpenFirmwareFile;
                case InvalidBuildVectorException _:
                    return ExitCode.InvalidBuildVector;
				case FirmwareUpdateNotSupportedForDeviceException _:
					return ExitCode.FirmwareUpdateNotSupportedForThisDevice;
                case FirmwareUpdateNotSupportedInThisVersionException _:
                    return ExitCode.FirmwareUpdateNotSupportedByThisVersion;
                case RegionNotFoundInBuildVectorException _:
					return ExitCode.RegionNotFoundInBuildVector;
				case LanguageNotFoundInBuildVectorException _:
					return ExitCode.LanguageNotFoundInBuildVector;
				case TargetMismatchException _:
					return ExitCode.FirmwareFileDoesNotMatchDevice;
				// The result depends on the status carried by the exception. For example,
				// HeadsetFirmwareVersionAlreadyUpToDate gives FirmwareAlreadyUpToDate rather than
				// a generic failure.
				case PreconditionNotSatisfiedException e:
					return MissingPreconditionExitCodeMapping.GetExitCode(e.MissingPrecondition);
				case DowngradeNotAllowedException _:
					return ExitCode.DowngradeNotAllowed;
				// Both protocol exceptions share UnsupportedProtocol. FwuManager throws the
				// unknown variant when -protocol does not parse as a FirmwareUpdateProtocolId.
				case FirmwareUpdateProtocolException _:
					return ExitCode.UnsupportedProtocol;
				case UnknownFirmwareUpdateProtocolException _:
					return ExitCode.UnsupportedProtocol;
				case OtaNotSupportedException _:
					return ExitCode.FailedToCreateOtaFwUpdaterConnectUsbCable;
				case HeadsetNotConnectedException _:
					return ExitCode.HeadsetNotConnected;
				case FirmwareUpdateNotSupportedOnArmException _:
					return ExitCode.FirmwareUpdateNotSupportedOnArmProcessor;
				case CreateFirmwareUpdaterException _:
					return ExitCode.FailedToCreateFirmwareUpdater;
				case DeviceManagementException _:
					return ExitCode.FailedToInitializeDeviceManager;
				case NoMatchingDeviceException _:
					return ExitCode.NoMatchingDeviceAttached;
				case FailedToStartUpdateException _:
					return ExitCode.FailedToStartFwUpdate;
				case FirmwareUpdateFailedException _:
					return ExitCode.FirmwareUpdateFailed;
				case DeferUpdateNotSupportedByDeviceException _:
					return ExitCode.DeferUpdateNotSupportedForThisDevice;
				case DeviceMatchingException _:
					return ExitCode.ConflictingDeviceIds;
				case AmbiguousDeviceIdentificationException _:
					return ExitCode.AmbiguousDeviceIds;
				case LogFileCreationException _:
					return ExitCode.FailedToCreateLogFile;
				case UpdateProtocolNotSupportedOnConnectionException _:
					return ExitCode.ProtocolNotSupportedOverConnection;
				// Any exception type not listed above, including platform exceptions, ends up
				// here.
				default:
					return ExitCode.UnknownError;
			}
		}
	}
}
