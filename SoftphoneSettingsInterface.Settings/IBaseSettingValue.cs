namespace SoftphoneSettingsInterface.Settings {
    /// <summary>
    /// Common type of every setting value; the runtime type of a Setting's Value tells the host
    /// which kind of option it is.
    /// </summary>
    public interface IBaseSettingValue {
    }
}
