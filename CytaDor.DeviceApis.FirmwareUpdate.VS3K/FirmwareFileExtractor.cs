using System;
using System.IO;
using System.Linq;
using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
    /// <summary>
    /// Unpacks a VS3K firmware file (a build vector zip) and finds the files the update burns.
    /// </summary>
    public static class FirmwareFileExtractor
    {
        private const string UptExtension = ".upt";
        private const string IteImageName = "IspPart2.iso";

        /// <summary>
        /// Unpacks the firmware file to a folder of its own and returns the FW binary, the UPT
        /// file, the ITE image (null when absent) and the build vector's MainVersion, the system
        /// firmware version the devices report after the update. Throws when a required part is
        /// missing.
        /// </summary>
        public static (string FwBinaryPath, string UptFilePath, string IteFirmwarePath, string ExpectedSystemFirmwareVersion) ExtractAndResolveFirmwareFiles(string firmwareFilePath)
        {
            var result = Extract(firmwareFilePath);
            if (!result.Success)
            {
                throw new InvalidOperationException(result.ErrorResult.ToString());
            }

            return (result.FwBinaryPath, result.UptFilePath, result.IteFirmwarePath, result.ExpectedSystemFirmwareVersion);
        }

        private static FirmwareFilesResult Extract(string firmwareFilePath)
        {
            if (!File.Exists(firmwareFilePath))
            {
                return FirmwareFilesResult.CreateFailure(FirmwareUpdateResult.Failure("Firmware file not found", firmwareFilePath));
            }

            FirmwareBuildVector buildVector;
            try
            {
                var unpackFolder = Path.Combine(Path.GetTempPath(), "VS3K", Path.GetFileNameWithoutExtension(firmwareFilePath) + "-" + Guid.NewGuid().ToString("N"));
                buildVector = BuildVectorReader.Load(firmwareFilePath, unpackFolder);
            }
            catch (Exception ex)
            {
                return FirmwareFilesResult.CreateFailure(FirmwareUpdateResult.Failure("Firmware file could not be read", ex.Message));
            }

            var files = buildVector.FirmwareFiles.Select(f => f.Filename).ToList();
            var iteImage = files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), IteImageName, StringComparison.OrdinalIgnoreCase));
            var upt = files.FirstOrDefault(f => string.Equals(Path.GetExtension(f), UptExtension, StringComparison.OrdinalIgnoreCase));
            var fwBinary = files.FirstOrDefault(f => f != iteImage && f != upt);

            if (fwBinary == null || upt == null)
            {
                return FirmwareFilesResult.CreateFailure(FirmwareUpdateResult.Failure(
                    "Firmware file is incomplete", "A FW binary and a UPT file are required"));
            }

            return FirmwareFilesResult.CreateSuccess(fwBinary, upt, iteImage, buildVector.MainVersion.ToString());
        }
    }
}
