/*
 * Choice payload holding the allowed options and the current pick, both fixed at construction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SoftphoneSettingsInterface.Settings {
    public class ListSettingValue : IBaseSettingValue {
        public ListSettingValue(List<string> values, string value) {
            // Wraps the caller's list without copying, so later edits to that list show through.
            Values = new ReadOnlyCollection<string>(values);
            Value = value;
        }

        public ReadOnlyCollection<string> Values { get; private set; }
        public string Value { get; private set; }
    }
}
