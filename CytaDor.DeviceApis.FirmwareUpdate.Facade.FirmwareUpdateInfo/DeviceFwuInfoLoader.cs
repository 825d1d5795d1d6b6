/*
 * Builds the device firmware-update info repository once and caches it. The first call to
 * LoadDefaultDeviceFwuInfo parses the XML file named in the configuration. It then merges in, one
 * after another, each extra XML file listed by the device info store. A failing extra file is
 * logged at debug level and skipped, while a failure on the default file propagates to the caller.
 * Later calls return the cached repository without reading any file.
 */
using System;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.Logging;

using FileNotFoundException = System.IO.FileNotFoundException;

using XmlException = System.Xml.XmlException;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo
{
    public class DeviceFwuInfoLoader : IDeviceFwuInfoLoader
    {
        private readonly IDeviceInfoParser deviceInfoParser;
        private readonly IDeviceInfoConfiguration settings;
        private readonly IDeviceInfoStore deviceInfoStore;
        private readonly ILogger logger;

        /// <summary>
        /// Cached result, null until the default file has parsed; if that parse throws, it stays
        /// null and the next call tries again.
        /// </summary>
        private IDeviceFwuInfoRepository deviceInfo;

        public DeviceFwuInfoLoader(
            IDeviceInfoParser deviceInfoParser,
            IDeviceInfoConfiguration settings,
            IDeviceInfoStore deviceInfoStore,
            ILogger logger)
        {
            this.deviceInfoParser = deviceInfoParser;
            this.settings = settings;
            this.deviceInfoStore = deviceInfoStore;
            this.logger = logger;
        }

        public IDeviceFwuInfoRepository LoadDefaultDeviceFwuInfo()
        {
            if (deviceInfo == null)
            {
                deviceInfo = deviceInfoParser.LoadFrom(settings.DeviceInfoXmlFilename);
                var localDeviceInfoFiles = deviceInfoStore.GetDeviceFwuInfoFiles();
                
                foreach (var deviceInfoAppDataPath in localDeviceInfoFiles)
                {
                    var optionalDeviceInfo = TryLoadOptional(deviceInfoAppDataPath);
                    if (optionalDeviceInfo != null)
                    {
                        // Merges run in the order the store lists files, each on the running
                        // result, with FirmwareUpdaterInfo.Version parsed as a Version.
                        deviceInfo = deviceInfo.MergeWith(optionalDeviceInfo, new Version(FirmwareUpdaterInfo.Version));
                    }
                }
            }

            return deviceInfo;
        }

        private IDeviceFwuInfoRepository TryLoadOptional(string path)
        {
            // Blank or whitespace paths are skipped without a log entry.
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            string message;

            try
            {
                return deviceInfoParser.LoadFrom(path);
            }
            catch (FileNotFoundException e)
            {
                message = $"Extra device FWU info file missing: {path}. Skipping file.";
                logger.LogDebug(e, message);
                return null;
            }
            catch (XmlException e)
            {
                message = $"Invalid XML detected for extra device FWU info file: {path}. Skipping file.";
                logger.LogDebug(e, message);
                return null;
            }
            catch (Exception e)
            {
                message = $"Unexpected exception while loading extra device FWU info file: {path}. Skipping file.";
                logger.LogDebug(e, message);
                return null;
            }
        }
    }
}
