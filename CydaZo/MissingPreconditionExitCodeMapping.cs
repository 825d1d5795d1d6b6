/*
 * Maps precondition status codes from the update library to process exit codes. The status-code
 * overload gives specific codes fixed targets, with several codes sharing one target, and sends
 * every other code to PreconditionsNotSatisfied. The ProtocolPreconditionStatus overload reports
 * Success when nothing is missing, and otherwise maps only the first missing precondition.
 */
using System.Linq;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Preconditions;

namespace CydaZo
{
	internal static class MissingPreconditionExitCodeMapping
	{
		public static ExitCode GetExitCode(PreconditionStatusCode statusCode)
		{
			switch (statusCode)
			{
				case PreconditionStatusCode.HeadsetFirmwareVersionAlreadyUpToDate:
					return ExitCode.FirmwareAlreadyUpToDate;
				case PreconditionStatusCode.FirmwareFileCannotBeOpened:
					return ExitCode.CannotOpenFirmwareFile;
				// All four build vector class codes collapse into InvalidBuildVector, so the exit
				// code alone does not tell them apart.
				case PreconditionStatusCode.ClassDoesNotContainTargetSubValue:
					return ExitCode.InvalidBuildVector;
				case PreconditionStatusCode.ClassDoesNotContainMainValue:
					return ExitCode.InvalidBuildVector;
				case PreconditionStatusCode.ClassDoesNotSupportUpdateType:
					return ExitCode.InvalidBuildVector;
				case PreconditionStatusCode.ClassDoesNotContainTargetMainValue:
					return ExitCode.InvalidBuildVector;
				case PreconditionStatusCode.FirmwareFileTargetIsOfWrongType:
					return ExitCode.FirmwareFileDoesNotMatchDevice;
				case PreconditionStatusCode.FirmwareFileNameOfWrongType:
					return ExitCode.FirmwareFileDoesNotMatchDevice;
				case PreconditionStatusCode.DeviceIsNotDocked:
					return ExitCode.HeadsetNotDocked;
				// Missing language pack metadata and the lack of a valid main build number both
				// report RegionNotFoundInBuildVector. Missing metadata data reports
				// LanguageNotFoundInBuildVector instead.
				case PreconditionStatusCode.LanguagePackMetaDataNorFound:
					return ExitCode.RegionNotFoundInBuildVector;
				case PreconditionStatusCode.FailedToLoadDfuDriver:
					return ExitCode.FailedToLoadDfuDriver;
				case PreconditionStatusCode.LanguagePackMetaDataDataNotFound:
					return ExitCode.LanguageNotFoundInBuildVector;
				case PreconditionStatusCode.FailedToDefaultFirmwareUpdate:
					return ExitCode.FirmwareUpdateFailed;
				case PreconditionStatusCode.FailedToConnectToDevice:
					return ExitCode.HeadsetNotConnected;
				case PreconditionStatusCode.FailedToObtainPrimaryBattery:
					return ExitCode.BatteryLevelTooLowForOtaUpdate;
				case PreconditionStatusCode.PrimaryBatteryLevelIsLessThanLaunchLimit:
					return ExitCode.ChargingCaseBatteryLevelTooLow;
				case PreconditionStatusCode.HeadsetHasUnknownProcessor:
					return ExitCode.FirmwareUpdateNotSupportedOnArmProcessor;
				case PreconditionStatusCode.NoValidMainBuildNumberFound:
					return ExitCode.RegionNotFoundInBuildVector;
				default:
					return ExitCode.PreconditionsNotSatisfied;
			}
		}

		internal static ExitCode GetExitCode(ProtocolPreconditionStatus preconditionStatus)
		{
			// An empty list means every precondition holds.
			if (preconditionStatus.MissingPreconditions.Any() == false)
				return ExitCode.Success;

			// Later entries are ignored. For example, [DeviceIsNotDocked, FailedToConnectToDevice]
			// gives HeadsetNotDocked.
			var firstMissingPrecondition = preconditionStatus.MissingPreconditions[0];
			return GetExitCode(firstMissingPrecondition);
		}
	}
}
