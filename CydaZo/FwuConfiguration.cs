/*
 * Defines the whole command-line model for one firmware update run. The parser fills the switches
 * and parameters through their attributes, and fills the nested option groups marked with
 * ParameterGroup. The object is then handed on through the narrower configuration interfaces it
 * implements. FwuManager reads it directly for the firmware file, protocol, transfer flags,
 * logging and language pack values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CydaZo.Commands;
using CydaZo.Configuration;

namespace CydaZo
{
	public class FwuConfiguration : ILogConfiguration, IDeviceInfoConfiguration, IDeviceMatchConfiguration, IDeviceDiscoveryConfiguration, IFirmwareConfiguration
	{
		[Parameter(new[] { "f", "firmware" }, Description = "Firmware filename"), Required]
		public string FirmwareFile { get; set; }

		[Switch(new[] { "d" }, Description = "[Deprecated] This switch has been deprected, downgrades are now allowed per default.")]
		public bool AllowDowngrade { get; set; }

		[Switch(new[] { "nosnupdate" }, Description = "Skip update of CSR serial number")]
		public bool SkipSerialNumberUpdate { get; set; }
		
		[Switch(new[] { "alltargets" }, Description = "Update all targets. Default is to skip subtargets that are already up to date")]
		public bool AllTargets { get; set; }

		/// <summary>
		/// Inverts -alltargets. FwuManager copies this value into the updater's
		/// SkipSubtargetUpdateIfUpToDate, so by default up-to-date subtargets are skipped.
		/// </summary>
		public bool SkipSubtargets => !AllTargets;

		/// <summary>
		/// If this and DeferUpdate are both set, FwuManager throws ConflictingArgumentsException.
		/// That check runs after the updater is created, before any transfer starts.
		/// </summary>
		[Switch(new[] { "transferonly" }, Description = "Transfer data to device without triggering update. This switch cannot be combined with -deferupdate")]
		public bool TransferOnly { get; set; }

		[Switch(new[] { "deferupdate" }, Description = "Transfer data to device and trigger deferred update (device scheduled update). This switch cannot be combined with -transferonly")]
        public bool DeferUpdate { get; set; }

        /// <summary>
        /// Must be null, empty, or text that Enum.TryParse accepts as a FirmwareUpdateProtocolId,
        /// meaning a case-sensitive name or a number. Any other text leads to
        /// UnknownFirmwareUpdateProtocolException.
        /// </summary>
        [Parameter(new[] { "protocol" }, Description = "Request specified firmware update protocol")]
		public string Protocol { get; set; }

		/// <summary>
		/// Defaults to DeviceInfo.xml beside the running assembly. If that directory cannot be
		/// determined, the bare file name is used and resolves against the working directory.
		/// </summary>
		[Parameter(new[] { "x" }, Description = "Include the specified DeviceInfo.xml file")]
		public string DeviceInfoXmlFilename { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? String.Empty, "DeviceInfo.xml");

		[Parameter(new[] { "c" }, Description = "Include the specified FwVersionConstraints.xml file")]
		public string FwVersionConstraintsXmlFilename { get; set; }

		[ParameterGroup(Description = "Device Identification")]
		public DeviceIdentificationSettings DeviceIdentificationSettings { get; set; }

		/// <summary>
		/// These three forwarders assume the parser has populated DeviceIdentificationSettings.
		/// </summary>
		public string DeviceInstanceId => DeviceIdentificationSettings.DeviceInstanceId;

		public List<int> ProductIds => DeviceIdentificationSettings.ProductIds;

		public int[] DfuProductIds => DeviceIdentificationSettings.DfuProductIds;

		[ParameterGroup(Description = "Firmware Configuration")]
		public FirmwareConfiguration FirmwareConfiguration { get; set; }

		[ParameterGroup(Description = "Logging")]
		public LogSettings LogSettings { get; set; }

		[ParameterGroup(Description = "Device Discovery")]
		public DeviceDiscoveryConfiguration DeviceDiscovery { get; set; }
	}
}
