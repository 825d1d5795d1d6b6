/*
 * Holds command-line options, bound through parameter attributes, for identifying a device,
 * choosing firmware display and tune settings, enabling Bluetooth Classic discovery, and logging.
 * DeviceIdentificationSettings collects the identifiers that select a device: instance ID, product
 * IDs, firmware update mode PIDs and serial number. FirmwareConfiguration turns its numeric codes
 * into a build vector configuration. LogSettings falls back to the per-user data folder defined by
 * AppSettings.
 */
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.ModelBase;
using System;
using System.Collections.Generic;
using System.Globalization;
using static CytaDor.DeviceApis.ModelBase.Option;

namespace CydaZo.Configuration
{
    public class DeviceIdentificationSettings
    {
        private List<int> productIds;
        /// <summary>
        /// Set name shared by all four identifier parameters below, which places them under the
        /// same RequireSet.
        /// </summary>
        private const string DeviceIdentifierSet = "Device Identifier";

        [Parameter("instanceid", Description = "Device Instance ID (Windows PnP) of connected USB device. Used for update of a single device")]
        [RequireSet(DeviceIdentifierSet)]
        public string DeviceInstanceId { get; set; }

        [Parameter("p", "pid", Description = "PID of connected USB device. Used for update and recovery as well as for identifyiong Bluetooth dongle for ota update (multiple -p arguments allowed)")]
        [RequireSet(DeviceIdentifierSet)]
        [NumberStyle(NumberStyles.HexNumber)]
        public int[] InitialProductIds { get; set; }

        /// <summary>
        /// Copied from InitialProductIds on the first read and then cached. A later reassignment of
        /// InitialProductIds is not seen, while items added to the returned list stay there for
        /// later reads.
        /// </summary>
        public List<int> ProductIds => 
            productIds ?? (productIds = new List<int>(InitialProductIds));

        [Hidden]
        [Parameter("dfupid", Description = "Firmware update mode PID of connected USB device. Used for automated test when normal mode PID might not be known")]
        [RequireSet(DeviceIdentifierSet)]
        [NumberStyle(NumberStyles.HexNumber)]
        public int[] DfuProductIds { get; set; }

        [Parameter("esn", Description = "Electronic serial number of the device. The preferred way of uniquely identifying a device connected to the system")]
        [RequireSet(DeviceIdentifierSet)]
        public string SerialNumber { get; set; }
    }

    public class FirmwareConfiguration
    {
        [Parameter("region", Description = "Region code for display (1=EMEA/AU/NZ, 2=NA, 3=NA/Japan, 4=UK/APAC, 5=Korean, 6=EA/Oceania, 7=Global)")]
        public int Region { get; set; }

        [Parameter("lang", Description = "Language code for display (Windows Culture ID, e.g. 0x0409=English)")]
        [NumberStyle(NumberStyles.HexNumber)]
        public int LanguageCode { get; set; }

        [Parameter("tuneregion", Description = "Region code for tunes (1=EMEA/AU/NZ, 2=NA, 3=NA/Japan, 4=UK/APAC, 5=Korean, 6=EA/Oceania, 7=Global)")]
        public int TuneRegion { get; set; }
        
        [Parameter("tunelang")]
        public int TuneLanguageCode { get; set; }

        /// <summary>
        /// Each code becomes Some only when it is greater than zero. Zero, the default for an
        /// option that was not set, and negative values become None. For example, LanguageCode
        /// 0x0409 yields Some(LanguageId(1033)), while Region 0 yields None.
        /// </summary>
        public BuildVectorConfiguration ToBuildVectorConfiguration() =>
            new BuildVectorConfiguration(
                LanguageCode > 0 ? Some(new LanguageId(this.LanguageCode)) : None<LanguageId>(),
                Region > 0 ? Some(new RegionId(this.Region)) : None<RegionId>(),
                TuneRegion > 0 ? Some(new RegionId(this.TuneRegion)) : None<RegionId>());
    }

    public class DeviceDiscoveryConfiguration
    {
        [Switch("enable-classic-bt", Description = "Enable support for Bluetooth Classic devices. Please note that the Bluetooth protocol only allows one application to open a connection with a Bluetooth Classic device at a time.")]
        public bool EnableBluetoothClassic { get; set; }
    }

    public class LogSettings
    {
        /// <summary>
        /// Log defaults point at the same per-user data folder as AppSettings.
        /// </summary>
        public static readonly string DefaultLogLocation = AppSettings.UserDataPath;
        public static readonly string DefaultLogName = "logfile.txt";

        [Switch("l", "log", Description = "Create log file in the directory specified by the 'loglocation' parameter or default to %LOCALAPPDATA%\\Fenlario")]
        public bool CreateLogFile { get; set; }

        [Parameter("logname", Description = "Specify the log filename. Default name is 'logfile.txt'")]
        public string LogFilename { get; set; }

        [Parameter("loglocation", Description = "Specify a directory for log files. Default location is %LOCALAPPDATA%\\Fenlario")]
        public string LogLocation { get; set; }

        /// <summary>
        /// True only when neither a location nor a filename was supplied; giving just a filename,
        /// such as logname=run.txt, makes it false.
        /// </summary>
        public bool DefaultLocation => String.IsNullOrEmpty(LogLocation) && String.IsNullOrEmpty(LogFilename);
    }
}
