/*
 * Immutable named group of settings with its own id, help text and whether it starts expanded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SoftphoneSettingsInterface.Settings {
    public class SettingsGroup {
        public SettingsGroup(Guid id, string name, string helpText, bool defaultExpanded, List<Setting> settings) {
            Id = id;
            Name = name;
            HelpText = helpText;
            DefaultExpanded = defaultExpanded;
            // ReadOnlyCollection wraps the given list without copying it, so a null list throws
            // and later edits to the caller's list still appear here.
            Settings = new ReadOnlyCollection<Setting>(settings);
        }

        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public string HelpText { get; private set; }
        public bool DefaultExpanded { get; private set; }
        public ReadOnlyCollection<Setting> Settings { get; private set; }
    }
}
