/*
 * Adapts the shared PanaCastAPI.PanaCast object to IPanaCastApi and serialises device access
 * through a system-wide mutex. Almost every device call runs inside using (mutex.Enter()), so the
 * mutex is released even when the call throws. The wrapped results are converted into this
 * library's types: PanaCastVersion, PanaCastSettingsCollection and StreamingStatus. Dispose closes
 * the mutex handle and then raises Disposed, which the factory uses to drop its reference count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using PanaCastAPI;

namespace CytaDor.DeviceApis.PanaCast
{
    internal class PanaCastApiWrapper : IPanaCastApi
    {
        private readonly IUvcMutex mutex;

        public PanaCastApiWrapper(PanaCastAPI.PanaCast api, IUvcMutex mutex)
        {
            Api = api;
            this.mutex = mutex;
        }

        internal PanaCastAPI.PanaCast Api { get; }

        public event EventHandler Disposed;

        /// <summary>
        /// The mutex handle is closed before Disposed fires, so the wrapper cannot be used for
        /// device calls once the factory has released the API.
        /// </summary>
        public void Dispose()
        {
            mutex.Dispose();
            Disposed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The handle returned by Enter is discarded, so ownership lasts until FreeDevice. A Mutex
        /// belongs to a thread, so FreeDevice must run on the thread that reserved the device, or
        /// ReleaseMutex throws.
        /// </summary>
        public void ReserveDevice()
        {
            mutex.Enter();
        }

        public void FreeDevice()
        {
            mutex.Leave();
        }

        public PanaCastVersion GetFirmwareVersion(string serialNumber)
        {
            using (mutex.Enter())
            {
                var versionString = Api.GetFirmwareVersion(serialNumber);
                return PanaCastVersion.Parse(versionString);
            }
        }

        public int GetPeopleCount(string serialNumber)
        {
            using (mutex.Enter())
            {
                return Api.GetPeopleCount(serialNumber);
            }
        }

        public PanaCastSettingsCollection GetProperties(string serialNumber)
        {
            using (mutex.Enter())
            {
                var settings = Api.GetProperties(serialNumber)
                    .Select(s => new PanaCastSetting(s))
                    .ToArray();

                return new PanaCastSettingsCollection(settings);
            }
        }

        public bool IsCameraStreaming(string serialNumber)
        {
            using (mutex.Enter())
            {
                return Api.IsCameraStreaming(serialNumber);
            }
        }

        /// <summary>
        /// Both readings are taken under one mutex hold, so no other lock holder can touch the
        /// device between them. The timestamp is taken after both reads.
        /// </summary>
        public StreamingStatus GetStreamingStatus(string serialNumber)
        {
            using (mutex.Enter())
            {
                var isCameraStreaming = Api.IsCameraStreaming(serialNumber);
                var peopleCount = Api.GetPeopleCount(serialNumber);
                return new StreamingStatus(peopleCount, isCameraStreaming, DateTimeOffset.Now);
            }
        }

        /// <summary>
        /// Passed straight through without taking the mutex.
        /// </summary>
        public void SetProgressHandler(PanaCastAPI.PanaCast.ProgressHandler handler)
        {
            Api.SetProgressHandler(handler);
        }

        public void SetProperties(string serialNumber, IEnumerable<PanaCastSettingUpdate> propertyValues)
        {
            using (mutex.Enter())
            {
                // Only the shared Empty instance is dropped. The comparison is by reference, so a
                // separately built update with a null ID and value 0 is still sent.
                var updatePropertyValues = propertyValues
                    .Where(u => u != PanaCastSettingUpdate.Empty)
                    .Select(u => new ManagedWritePropertyValue(u.Id, u.Value))
                    .ToArray();

                // If every update was Empty, or the input was empty, the device is not called at
                // all.
                if (updatePropertyValues.Any())
                {
                    Api.SetProperties(serialNumber, updatePropertyValues);
                }
            }
        }

        public void UpdateFirmware(string serialNumber, string firmwareFile)
        {
            using (mutex.Enter())
            {
                Api.UpdateFirmware(serialNumber, firmwareFile);
            }
        }

        public bool WaitForDevice(string serialNumber)
        {
            return WaitForDevice(serialNumber, PanaCastHeuristics.StartupTime);
        }

        /// <summary>
        /// Polls by reading the firmware version and holds the mutex for the whole wait. Not-found,
        /// busy and SEH errors count as "not ready yet", while any other exception propagates.
        /// After each failure it sleeps one second, so with 15 seconds it makes roughly 15
        /// attempts. The last failed attempt still sleeps, so the total can exceed maxWait by about
        /// a second plus the call time. A zero or negative maxWait returns false without calling
        /// the device.
        /// </summary>
        public bool WaitForDevice(string serialNumber, TimeSpan maxWait)
        {
            using (mutex.Enter())
            {
                var deviceIsReady = false;
                var stopWatch = Stopwatch.StartNew();
                while (!deviceIsReady && stopWatch.Elapsed < maxWait)
                {
                    try
                    {
                        Api.GetFirmwareVersion(serialNumber);
                        deviceIsReady = true;
                    }
                    catch (SEHException)
                    {
                    }
                    catch (DeviceNotFoundManagedException)
                    {
                    }
                    catch (DeviceBusyManagedException)
                    {
                    }

                    if (!deviceIsReady)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                return deviceIsReady;
            }
        }
    }
}
