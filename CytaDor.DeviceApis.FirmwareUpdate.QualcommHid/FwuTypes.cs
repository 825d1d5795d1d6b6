/*
 * Enumerations for a firmware update: its steps, the states of the device, and the attach, detach
 * and mass-storage waits the host goes through.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.QualcommHid
{
    /// <summary>
    /// Members have fixed explicit values, so reordering them keeps each numeric code unchanged.
    /// </summary>
    internal enum FwuStep
    {
        ACCEPT_FILE = 0,
        FILE_TRANSFER_DONE = 1,
        START_UPGRADE = 2,
        PRE_CHECK_PACKAGE = 3,
    }

    internal enum DeviceFwuState
    {
        /// <summary>
        /// Unknown is 0, which is also the default of an unassigned field of this type.
        /// </summary>
        Unknown,
        MainProcFwuStarted,
        Done,
        CoFwuProcStarted
    }

    internal enum FwUpdateStates
    {
        /// <summary>
        /// None is 0, the default of an unassigned field of this type.
        /// </summary>
        None,
        WaitingForHidDeviceToDetachBeforeEject,
        WaitingForHidDeviceToAttachBeforeEject,
        WaitingForMassStorageDevice,
        WaitingForHidDeviceToDetachAfterEject,
        WaitingForHidDeviceToAttachAfterEject,
        WaitingForHidDeviceToDetachAfterMyriadXUpdate,
        WaitingForHidDeviceToAttachAfterMyriadXUpdate
    }
}
