namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOta
{
    using System;

    /// <summary>
    /// Interface describing queue for ota processing
    /// </summary>
    public interface IOtaWorkQueue
    {
        /// <summary>
        /// Start queue processing.
        /// </summary>
        void Start();

        /// <summary>
        /// Stop queue processing.
        /// </summary>
        void Stop();

        /// <summary>
        /// Add work to queue.
        /// </summary>
        /// <param name="action">Action to add to queue.</param>
        void AddWork(Action action);
    }
}
