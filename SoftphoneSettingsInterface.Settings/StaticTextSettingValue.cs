/*
 * Immutable payload for a setting that only displays fixed text.
 */
namespace SoftphoneSettingsInterface.Settings {
    public class StaticTextSettingValue : IBaseSettingValue {
        public StaticTextSettingValue(string text) {
            Text = text;
        }

        public string Text { get; private set; }
    }
}
