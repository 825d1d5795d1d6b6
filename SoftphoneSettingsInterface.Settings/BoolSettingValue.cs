/*
 * Immutable on/off payload for a setting, fixed at construction.
 */
namespace SoftphoneSettingsInterface.Settings {
    public class BoolSettingValue : IBaseSettingValue {
        public BoolSettingValue(bool value) {
            Value = value;
        }

        public bool Value { get; private set; }
    }
}
