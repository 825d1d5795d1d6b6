/*
 * SaveFirmwareUpdateInfoCommand calls IsJsonConfiguration first, then
 * ConvertJsonConfigurationToXml only when that returns true, and Cleanup always afterwards.
 */
namespace CydaZo.Commands
{
    public interface IJsonFirmwareUpdateInfoConverter
    {
        bool IsJsonConfiguration(SaveDeviceFirmwareUpdateInfoCommandSettings settings);
        string ConvertJsonConfigurationToXml(SaveDeviceFirmwareUpdateInfoCommandSettings settings);
        void Cleanup();
    }
}
