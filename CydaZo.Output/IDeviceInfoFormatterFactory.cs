/*
 * Returns the device info formatter for the requested OutputFormat.
 */
namespace CydaZo.Output
{
    public interface IDeviceInfoFormatterFactory
    {
        IDeviceInfoFormatter Create(OutputFormat outputFormat);
    }
}
