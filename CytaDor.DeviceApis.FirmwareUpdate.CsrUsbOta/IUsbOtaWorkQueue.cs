using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrUsbOta
{
    /// <summary>
    /// Work runs serially on one background thread between Start and Stop; adding work after Stop
    /// leaves it unexecuted.
    /// </summary>
    public interface IUsbOtaWorkQueue
    {
        /// <summary>
        /// Should be called after the queue has been created 
        /// </summary> 
        void Start();

        /// <summary>
        /// Should be called before the queue is disposed
        /// </summary>
        void Stop();

        /// <summary>
        /// Adds work to be executed by the queue
        /// </summary>
        /// <param name="action">The piece of work to be executed</param>
        void AddWork(Action action);
    }
}
