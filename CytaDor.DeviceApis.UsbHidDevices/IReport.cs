/*
 * Common report contract; each report exposes only its ReportId.
 */
namespace CytaDor.DeviceApis.UsbHidDevices
{
    public interface IReport
    {
        ReportId ReportId { get; }
    }
}
