/*
 * Immutable request to set one property ID to a value.
 */
namespace CytaDor.DeviceApis.PanaCast
{
    public class PanaCastSettingUpdate
    {
        /// <summary>
        /// Shared "no change" marker; SetProperties recognises only this exact instance and skips
        /// it.
        /// </summary>
        public static readonly PanaCastSettingUpdate Empty = new PanaCastSettingUpdate(null, 0);

        public PanaCastSettingUpdate(string id, int value)
        {
            Id = id;
            Value = value;
        }

        public string Id { get; }
        public int Value { get; }
    }
}
