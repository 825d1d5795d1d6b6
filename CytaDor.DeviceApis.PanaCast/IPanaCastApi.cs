/*
 * Contract for a camera device API keyed by serial number. Callers can hold exclusive device
 * access across several calls with ReserveDevice and FreeDevice, or use the single calls on their
 * own.
 */
using System;
using System.Collections.Generic;
using PanaCastAPI;

namespace CytaDor.DeviceApis.PanaCast
{
    public interface IPanaCastApi : IDisposable
    {
        /// <summary>
        /// Must be paired with FreeDevice on the same caller. The individual calls in between can
        /// still run, because they re-enter the same lock.
        /// </summary>
        void ReserveDevice();
        void FreeDevice();
        PanaCastVersion GetFirmwareVersion(string serialNumber);
        int GetPeopleCount(string serialNumber);
        PanaCastSettingsCollection GetProperties(string serialNumber);
        bool IsCameraStreaming(string serialNumber);
        void SetProgressHandler(PanaCastAPI.PanaCast.ProgressHandler handler);
        void SetProperties(string serialNumber, IEnumerable<PanaCastSettingUpdate> settingUpdates);
        void UpdateFirmware(string serialNumber, string firmwareFile);
        StreamingStatus GetStreamingStatus(string serialNumber);
        bool WaitForDevice(string serialNumber);
        bool WaitForDevice(string serialNumber, TimeSpan maxWait);
    }
}
