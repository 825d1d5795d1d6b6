/*
 * Reads the first packet byte to decide whether the camera is streaming, and so busy.
 */
using CytaDor.DeviceApis.LanvaRen;

using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Gnp.Data
{
    public static class VideoCameraStatus
    {
        private enum Status : byte
        {
            Off,
            VideoStreaming,
            AudioStreaming,
            VideoAndAudioStreaming,
        }

        public static bool IsBusyStatus(PacketData data)
        {
            var statusCode = data[0];

            // Defined nonzero codes such as 2 mean busy; 0, or an undefined code such as 9, does
            // not.
            return Enum.IsDefined(typeof(Status), statusCode) && statusCode > (byte) Status.Off;
        }
    }
}
