/*
 * Immutable description of one setting: its id, label, help text, state flags and a typed value
 * payload whose concrete class tells what kind of setting it is.
 */
using System;

namespace SoftphoneSettingsInterface.Settings {
    public class Setting {
        public Setting(Guid id, string name, string helpText, bool enabled, bool isDisableable, bool supportsAutoMode, IBaseSettingValue settingValue) {
            Id = id;
            Name = name;
            HelpText = helpText;
            Enabled = enabled;
            // IsProtected is filled from the isDisableable argument.
            IsProtected = isDisableable;
            Value = settingValue;
            // CanInvoke is filled from the supportsAutoMode argument.
            CanInvoke = supportsAutoMode;
        }

        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public string HelpText { get; private set; }
        public bool Enabled { get; private set; }
        public bool IsProtected { get; private set; }
        public bool CanInvoke { get; private set; }
        public IBaseSettingValue Value { get; private set; }
    }
}
