/*
 * Loads the vendor id, product id, comment and version from a DFU file and returns them as a
 * DfuFirmwareFile; each failure is thrown as a PreconditionNotSatisfiedException carrying its
 * status code. The ids are not checked here; DfuFirmwareFile.ValidateForDfuProductId does that.
 */
using System;
using DfuEngineWrapper;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Dfu
{
    /// <summary>
    /// Reads a DFU file through the CSR DFU engine. The comment must start with "1 " followed by
    /// the version, e.g. "1 2.5.0 build" gives 2.5.0.
    /// </summary>
    public class DfuFirmwareFileReader : IDfuFirmwareFileReader
    {
        private readonly ILogger logger;

        public DfuFirmwareFileReader(ILogger logger)
        {
            this.logger = logger;
        }

        public DfuFirmwareFile LoadFrom(string path)
        {
            string comment = "";
            int vendorId = 0;
            int productId = 0;
            int bcdDevice = 0;

            // The engine instance lives only for the validity check and is disposed before the
            // comment is parsed.
            using (var dfuApi = new DfuApi())
            {
                if (!dfuApi.IsDFUFileValid(path, ref comment, ref vendorId, ref productId, ref bcdDevice))
                {
                    throw new PreconditionNotSatisfiedException(PreconditionStatusCode.InvalidDfuFile, $"{path} is not a valid DFU file");
                }
            }

            logger.LogDebug($"DFU file vendor ID: 0x{vendorId:X04}, product ID: 0x{productId:X04}");
            logger.LogDebug($"DFU file comment: {comment}");

            string[] parts = comment.Split(' ');
            // A comment that does not start with "1 " fails here, for example "2 1.0".
            if (!comment.StartsWith("1 ") || parts.Length < 2)
            {
                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.MissingVersionInDfuComment, $"No version in the comment of DFU file {path}");
            }

            FirmwareVersion version;
            try
            {
                // The Version constructor throws on a malformed string; for the comment "1 " the
                // second part is empty, which throws and is reported as
                // InvalidVersionInDfuComment.
                version = FirmwareVersion.From(new Version(parts[1]));
            }
            catch (Exception e)
            {
                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.InvalidVersionInDfuComment, $"Invalid version in the comment of DFU file {path}", e);
            }

            return new DfuFirmwareFile(path, new VendorId(vendorId), new ProductId(productId), comment, version);
        }
    }
}
