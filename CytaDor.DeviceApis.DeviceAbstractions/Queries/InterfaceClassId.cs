using System;

namespace CytaDor.DeviceApis.DeviceAbstractions.Queries
{
    /// <summary>
    /// Device interface classes, the values of System.Devices.InterfaceClassGuid.
    /// </summary>
    public static class InterfaceClassId
    {
        /// <summary>
        /// DEVINTERFACE_AUDIO_CAPTURE: audio recording endpoints such as a headset microphone.
        /// </summary>
        public static readonly Guid AudioCapture = new Guid("2eef81be-33fa-4800-9670-1cd474972c3f");
    }
}
