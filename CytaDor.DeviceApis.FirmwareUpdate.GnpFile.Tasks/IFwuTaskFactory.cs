/*
 * Builds the firmware-update steps that callers run through IFwuTask: copying a file to a GN
 * protocol address, a busy step for a device, device programming, and recovery of a device in DFU
 * mode. Every step except the busy step gets its own logger and cancellation token.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.Extensions.Files;
using CytaDor.DeviceApis.UsbDeviceScanning;
using Microsoft.Extensions.Logging;
using System.Threading;

namespace CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks
{
    public interface IFwuTaskFactory
    {
        IFwuTask CreateCopyFileTask(ILogger logger, CancellationToken token, Address gnpAddress, string filePath, string fileName, IGnpFileService fileService);
        IFwuTask CreateBusyTask(IDevice device, Address gnpAddress);
        IFwuTask CreateProgrammingTask(ILogger logger, CancellationToken token, IGnProtocol gnpDevice, Address gnpAddress, ProductId productId, SerialNumber serialNumber);
        IFwuTask CreateRecoverFwuTask(ILogger logger, CancellationToken token, Address gnpAddress, ProductId productId, ProductId dfuProductId, SerialNumber serialNumber, IUsbDeviceScanner deviceScanner);
    }
}
