/*
 * Callback through which a task reports itself, an integer progress value and a status message.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks
{
    public delegate void TaskProgressHandler(IFwuTask source, int progress, string statusMessage);
}
