/*
 * Gives read-only access to a stage's progress definition and a current integer offset.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl
{
    internal interface IStageProgressInfoReader
    {
        StageProgressDefinition StageProgress { get; }


        int GetCurrentOffset();
    }
}
