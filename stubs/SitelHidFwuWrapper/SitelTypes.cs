// Stand-in for SitelHidFwuWrapper.dll (the Sitel HID firmware update library's wrapper): the update
// targets, the statuses it reports to the progress handler, and its handler delegates.
namespace SitelHidFwuWrapper
{
    /// <summary>
    /// The part of the device an image is written to. A build vector names it by number
    /// (sitelHidTargetId); the numbers here are the stand-in's own.
    /// </summary>
    public enum Target
    {
        eTARGET_FW = 0,
        eTARGET_FW_BASE = 1,
        eTARGET_FW_HEADSET = 2,
        eTARGET_FW_CPLD = 3,
        eTARGET_FW_SENSOR = 4,
        eTARGET_FW_LANGUAGEPACK = 5,
        eTARGET_FW_GRAPHICS = 6,
        eTARGET_BLUECORE = 7,
        eTARGET_BLUECORE_PATCH = 8,
        eTARGET_SR_CPLD = 9,
        eTARGET_LANGPACK_UPDATE = 10,
        eTARGET_PATCH_BASE = 11,
        eTARGET_PATCH_HEADSET = 12,
        eTARGET_FW_DSP_BASE = 13,
        eTARGET_FW_DSP_SENSOR = 14,
        eTARGET_FW_DSP_HEADSET = 15,
        eTARGET_FW_DSP_SENSOR_HEADSET = 16,
        eTARGET_SECONDARY = 17,

        /// <summary>
        /// The code image of a device in bootloader mode; the image itself says where it goes.
        /// </summary>
        TARGET_CODE_TBC = 18,
    }

    /// <summary>
    /// What the library reports while it updates. The names the three generations of the Sitel
    /// updaters use for the same step are aliases of one value.
    /// </summary>
    public enum Status
    {
        STATUS_IDLE,
        STATUS_OK,
        STATUS_WAIT,
        STATUS_WAIT_FOR_DEVICE,
        STATUS_PLEASE_READ,
        STATUS_PLEASE_WAIT,
        STATUS_CHECK,
        STATUS_CHECK_MORE,
        STATUS_ERASING,
        STATUS_WRITING,
        STATUS_WRITING_MORE,
        STATUS_VERIFING,
        STATUS_BOOT_NORMAL,
        STATUS_DONE,
        STATUS_REBOOTED,
        SLAVE_UPDATING,
        SLAVE_UPDATING_CHECK,
        SLAVE_UPDATING_CHECK_MORE,
        SLAVE_UPDATING_WRITING,
        SLAVE_UPDATING_WRITING_MORE,
        STATUS_OPEN_DEVICE_FAILED,
        STATUS_OPEN_FILE_FAILED,
        STATUS_FILE_FORMAT_ERROR,
        STATUS_XML_FORMAT_ERROR,
        STATUS_CHECK_FIRMWARE_FAILED,
        STATUS_ERASE_PAGE_FAILED,
        STATUS_WRITE_PAGE_FAILED,
        STATUS_VERIFY_PAGE_FAILED,
        STATUS_FIRMWARE_INCOMPATIBLE,
        STATUS_NO_COMPATIBLE_TARGETS,
        STATUS_NOT_INITIALIZED,
        HID_FWU_READY,
        HID_FWU_NOT_READY,
        HID_FWU_HID_READY,
        HID_FWU_HID_NOT_READY,
        HID_FWU_REBOOT_IMG_SAME,
        HID_FWU_REBOOT_ABORTED,

        STATUS_CHECKING_FIRMWARE = STATUS_CHECK,
        HID_FWU_CHECKING = STATUS_CHECK,
        HID_FWU_ERASING = STATUS_ERASING,
        HID_FWU_WRITING = STATUS_WRITING,
        STATUS_VERIFYING = STATUS_VERIFING,
        HID_FWU_VERIFYING = STATUS_VERIFING,
        STATUS_DEVICE_REBOOTED = STATUS_BOOT_NORMAL,
    }

    public delegate void ProgressHandler(Status status, int percent);

    public delegate void DevicePresentHandler(bool headsetPresent);

    public delegate void DeviceAbsentHandler();
}
