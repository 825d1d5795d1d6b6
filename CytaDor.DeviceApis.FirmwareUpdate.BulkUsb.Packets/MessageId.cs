/*
 * Assigns ten consecutive message codes, 0x10 through 0x19, to names; the values are explicit, so
 * casts between numbers and names stay fixed.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Packets
{
    internal enum MessageId
    {
        MsgWrongMagic = 0x10,

        MsgCrcFailed = 0x11,

        MsgFileOpenFailed = 0x12,

        MsgFileSaveFailed = 0x13,

        MsgMissingStart = 0x14,

        MsgFileSizeMismatch = 0x15,

        MsgMd5Sum = 0x16,

        MsgStartSuccess = 0x17,

        MsgFileTransferSuccess = 0x18,

        MsgFwuInProgress = 0x19,
    }
}
