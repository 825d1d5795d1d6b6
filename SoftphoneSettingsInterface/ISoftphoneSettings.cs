/*
 * Contract for a settings provider that exposes grouped settings, accepts new values and
 * invocations by setting id, and raises property-change notifications.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SoftphoneSettingsInterface.Settings;

namespace SoftphoneSettingsInterface {
    public interface ISoftphoneSettings : INotifyPropertyChanged {
        string DataFolderPath { set; }
        ReadOnlyCollection<SettingsGroup> Settings { get; }

        void ChangeSetting(Guid id, IBaseSettingValue newValue);
        void Invoke(Guid id);
    }
}
