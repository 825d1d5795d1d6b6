/*
 * Carries what a firmware package is checked against: the DFU product id it must support, plus an
 * optional language, region and tune region. FirmwareBuildVectorValidator.Validate always checks
 * the product id and checks each optional setting only when it holds a value.
 */
using System;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class FirmwareBuildVectorConfiguration
    {
        public ProductId TargetDeviceDfuPid { get; }
        public Option<LanguageId> Language { get; }
        public Option<RegionId> Region { get; }
        public Option<RegionId> TuneRegion { get; }

        public FirmwareBuildVectorConfiguration(ProductId targetDeviceDfuPid, Option<LanguageId> language, Option<RegionId> region, Option<RegionId> tuneRegion)
        {
            TargetDeviceDfuPid = targetDeviceDfuPid;

            // An empty option means no check for that setting.
            Language = language;
            Region = region;
            TuneRegion = tuneRegion;
        }
    }
}
