/*
 * Free-text payload carrying the current value, its length bounds, and an optional regex with the
 * message to show when the text does not match.
 */
namespace SoftphoneSettingsInterface.Settings {
    public class TextSettingValue : IBaseSettingValue {
        public TextSettingValue(string value, int minLength, int maxLength, string regexPattern, string regexPatternErrorMessage) {
            Value = value;
            MinLength = minLength;
            MaxLength = maxLength;
            RegexPattern = regexPattern;
            // All bounds are stored as given; nothing here checks Value against them.
            RegexPatternErrorMessage = regexPatternErrorMessage;
        }

        public string Value { get; private set; }
        public int MinLength { get; private set; }
        public int MaxLength { get; private set; }
        public string RegexPattern { get; private set; }
        public string RegexPatternErrorMessage { get; private set; }
    }
}
