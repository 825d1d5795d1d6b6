/*
 * Contract for a work queue that is started, stopped, and given synchronous or asynchronous work.
 */
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.MxUvc
{
    public interface IProgressWorkQueue
    {
        void Start();
        void Stop();
        void AddWork(Action action);
        void AddWork(Func<Task> work);
    }
}
