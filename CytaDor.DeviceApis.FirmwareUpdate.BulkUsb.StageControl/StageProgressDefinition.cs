/*
 * Immutable pairing of a stage's progress label with its weight on the overall progress scale.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl
{
    internal class StageProgressDefinition
    {
        public string Info { get; }
        public int Weight { get; }
        public StageProgressDefinition(string info, int weight)
        {
            this.Info = info;
            this.Weight = weight;
        }
    }
}
