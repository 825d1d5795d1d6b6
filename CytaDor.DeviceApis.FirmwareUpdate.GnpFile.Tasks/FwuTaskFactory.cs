/*
 * Builds the update steps (file copy, busy check, programming wait and recovery), each constructed
 * directly from the arguments passed in. The updater obtains every step through IFwuTaskFactory
 * instead of calling the constructors itself.
 */
using System.Threading;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.Extensions.Files;
using CytaDor.DeviceApis.UsbDeviceScanning;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks
{
    public class FwuTaskFactory : IFwuTaskFactory
    {
        public IFwuTask CreateCopyFileTask(ILogger logger, CancellationToken token, Address gnpAddress, string filePath, string fileName, IGnpFileService fileService)
        {
            return new CopyFileTask(logger, token, gnpAddress, filePath, fileName, fileService);
        }

        public IFwuTask CreateBusyTask(IDevice device, Address gnpAddress)
        {
            return new BusyTask(device, gnpAddress);
        }

        public IFwuTask CreateProgrammingTask(ILogger logger, CancellationToken token, IGnProtocol gnpDevice, Address gnpAddress, UsbDeviceInformation.ProductId productId, UsbDeviceInformation.SerialNumber serialNumber)
        {
            return new ProgrammingTask(logger, token, gnpDevice, gnpAddress, productId, serialNumber);
        }

        /// <summary>
        /// The recovery step gets both the normal-mode and the update-mode product IDs and the
        /// scanner, while the programming step gets a protocol connection instead.
        /// </summary>
        public IFwuTask CreateRecoverFwuTask(ILogger logger, CancellationToken token, Address gnpAddress, UsbDeviceInformation.ProductId productId, UsbDeviceInformation.ProductId dfuProductId, UsbDeviceInformation.SerialNumber serialNumber, IUsbDeviceScanner deviceScanner)
        {
            return new RecoverTask(logger, token, gnpAddress, productId, dfuProductId, serialNumber, deviceScanner);
        }
    }
}
