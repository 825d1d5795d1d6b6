using System;
using System.Collections.Concurrent;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    /// <summary>
    /// IWorkQueue
    /// </summary>
    public interface IWorkQueue
    {
        /// <summary>
        /// Start
        /// </summary>
        void Start();
        /// <summary>
        /// Stop
        /// </summary>
        void Stop();

        /// <summary>
        /// AddWork
        /// </summary>
        /// <param name="action"></param>
        void AddWork(Action action);
    }
}
