using System;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// A lock shared by the processes that talk to headsets. Disposing the value Enter returns
    /// releases it.
    /// </summary>
    public interface IGnpMutex
    {
        IDisposable Enter(TimeSpan maxWait);

        IDisposable Enter();

        void Leave();
    }
}
