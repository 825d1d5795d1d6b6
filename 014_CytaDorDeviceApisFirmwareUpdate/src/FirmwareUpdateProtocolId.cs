namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Values are fixed protocol ids, so gaps must be kept as they are.
    /// </summary>
    public enum FirmwareUpdateProtocolId
    {
        CSR_DFU = 1,
        STM_DFU = 2,
        SITEL_HID = 4,
        CONEXANT_HID = 5,
        CSR_STM_HID = 6,
        CSR_OTA = 7,
        QCS_HID = 10,
        UVC = 11,
        SITEL_HID_OTA = 12,
        GNP_FILE = 13,
        CSR_OTA_EXT_CHUNK_NUMBERS = 16,
        CSR_OTA_SPLIT_IMAGE = 17,
        GN_BULK_USB = 18
    }
}
