/*
 * Immutable payload for a setting shown as a button, holding only its label text.
 */
namespace SoftphoneSettingsInterface.Settings {
    public class ButtonSettingValue : IBaseSettingValue {
        public ButtonSettingValue(string buttonText) {
            ButtonText = buttonText;
        }

        public string ButtonText { get; private set; }
    }
}
