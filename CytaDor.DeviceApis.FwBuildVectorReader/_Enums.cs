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
        BootloaderLoader,

        /// <summary>
        /// Read like firmware by the Sitel updaters; the reader never gives it.
        /// </summary>
        BV,

        // Names used by the updaters, as aliases of the content kinds above. Content types the
        // reader does not know are read as Firmware, so the image kinds are aliases of Firmware.
        FW = Firmware,
        FIRMWARE = Firmware,
        Application = Firmware,
        Normal = Firmware,
        DFU = Firmware,
        MassProductionDfu = Firmware,
        SqifPartition = Firmware,
        CspsPartition = Firmware,
        xCID_TARGET_ONLINE_FIRMWARE = Firmware,
        GFX = Graphics,
        LP = LanguagePack,
        LANGUAGES = LanguagePack,
        TuneData = LanguagePack,
        TP = TunePack,
        TUNESPACK = TunePack,
        TuneRegion = TunePack,
        CID_BOOTLOADER = Bootloader,
        xCID_TARGET_OFFLINE_BOOTLOADER = Bootloader,
        xCID_TARGET_OFFLINE_BOOTLOADER_LOADER = BootloaderLoader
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
        Headset = 0x07,

        // Names used by the Sitel updaters. DSP A is the DECT processor; the other Sitel
        // subtargets have no subtarget the reader gives, so they keep values of their own.
        xSUBTARGET_DSPA = DectProcessor,
        xSUBTARGET_BLUECORE = Bluecore,
        xSUBTARGET_DSPB = 0x08,
        xSUBTARGET_SENSOR = 0x09,
        xSUBTARGET_SPP = 0x0A
    }

    /// <summary>
    /// Base is 0 and so is the default, which an unknown target string leaves in place.
    /// </summary>
    public enum TargetID
    {
        Base = 0,
        Headset = 0x01,
        Dongle = 0x02,

        // Names used by the updaters and the build vector validator, as aliases of the targets
        // above: the base is the device attached to the PC, the headset the device it serves or
        // a device updated on its own.
        xTARGET_PRIMARY = Base,
        Link2BT = Base,
        Link2BT_NoLang = Base,
        AOA = Base,
        HS = Headset,
        xTARGET_HEADSET = Headset,
        HeadsetDevice = Headset,
        APPLICATION = Headset,
        CSRLOCAL = Headset,
        Bluecore = Headset,
        AddOn = Headset
    }
}
