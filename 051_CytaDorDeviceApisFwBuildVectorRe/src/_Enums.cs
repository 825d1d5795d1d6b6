namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    /// <summary>
    /// The order matters: Firmware is the default value, which an unknown content string leaves in
    /// place.
    /// </summary>
    public enum ContentID
    {
        Firmware,
        Graphics,
        LanguagePack,
        TunePack,
        PsKeys,
        Bootloader,
        BootloaderLoader
    }

    public enum RegionCollectionType
    {
        LanguagePack,
        TunePack
    }

    /// <summary>
    /// The explicit numbers are stable codes; do not renumber them.
    /// </summary>
    public enum SubtargetID
    {
        Unspecified = 0,
        DectProcessor = 0x01,
        Bluecore = 0x02,
        ArmInternalFlash = 0x03,
        ArmExternalFlash = 0x04,
        UsbController = 0x05,
        MmiProcessor = 0x06,
        Headset = 0x07
    }

    /// <summary>
    /// Base is 0 and so is the default, which an unknown target string leaves in place.
    /// </summary>
    public enum TargetID
    {
        Base = 0,
        Headset = 0x01,
        Dongle = 0x02
    }
}
