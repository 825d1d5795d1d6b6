/*
 * Read-only view of one device property, giving its ID, current value and allowed values. It also
 * builds validated update requests for SetProperties.
 */
using System.Linq;
using PanaCastAPI;

namespace CytaDor.DeviceApis.PanaCast
{
    public class PanaCastSetting
    {
        private readonly ManagedReadPropertyValue readPropertyValue;

        public PanaCastSetting(ManagedReadPropertyValue readPropertyValue)
        {
            this.readPropertyValue = readPropertyValue;
        }

        public string Id => readPropertyValue.guid;
        public int CurrentValue => readPropertyValue.currValueKey;
        public int[] PossibleValues => readPropertyValue.valueRange;

        public bool IsValid(int value)
        {
            return PossibleValues.Contains(value);
        }

        /// <summary>
        /// Order matters: validity is checked first, so an unchanged but invalid value still
        /// throws. For allowed values {0,1,2} with current value 1, UpdateTo(1) returns Empty,
        /// which SetProperties skips, while UpdateTo(2) returns a real update.
        /// </summary>
        public PanaCastSettingUpdate UpdateTo(int value)
        {
            if (!IsValid(value))
            {
                throw new InvalidSettingValueException(Id, value);
            }

            if (value == CurrentValue)
            {
                return PanaCastSettingUpdate.Empty;
            }

            return new PanaCastSettingUpdate(Id, value);
        }
    }
}
