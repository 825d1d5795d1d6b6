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
        GN_BULK_USB = 18,

        // Names used by the updater factory, the engines and the command line, as aliases of the
        // ids above.
        Csr = CSR_DFU,
        CsrDfu = CSR_DFU,
        Usb = CSR_DFU,
        Sitel = SITEL_HID,
        SitelDfu = SITEL_HID,
        Conexant = CONEXANT_HID,
        CphAdvance = CSR_STM_HID,
        CsrOta = CSR_OTA,
        CsrOtaOverUsb = CSR_OTA,
        UsbOtaV1 = CSR_OTA,
        Qualcomm = QCS_HID,
        Gaia = QCS_HID,
        MxUvc = UVC,
        SitelOta = SITEL_HID_OTA,
        SitelOnHoldUpdateOverHid = SITEL_HID_OTA,
        GnpFile = GNP_FILE,
        CsrVirtuosoWaspBBClient = CSR_OTA_EXT_CHUNK_NUMBERS,
        CsrOtaOverHid = CSR_OTA_EXT_CHUNK_NUMBERS,
        CsrVirtuosoWaspNBClient = CSR_OTA_SPLIT_IMAGE,
        CsrOtaSplitImages = CSR_OTA_SPLIT_IMAGE,
        CsrOtaOverBulkUsb = CSR_OTA_SPLIT_IMAGE,
        BulkUsb = GN_BULK_USB,

        /// <summary>
        /// PanaCast cameras are not listed in DeviceInfo.xml and never report an id. The value lies
        /// outside the byte range that devices report, so it cannot take a gap.
        /// </summary>
        PanaCast = 256,

        /// <summary>
        /// The Sitel updater also serves devices that report only this id. Its device value is not
        /// known, so it lies outside the byte range rather than in a gap.
        /// </summary>
        SitelLegacy = 257
    }
}
