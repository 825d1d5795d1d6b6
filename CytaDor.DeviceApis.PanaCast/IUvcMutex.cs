/*
 * Cross-process device lock: Enter returns a handle that releases the lock when disposed, and
 * Leave releases it explicitly.
 */
using System;

namespace CytaDor.DeviceApis.PanaCast
{
    public interface IUvcMutex : IDisposable
    {
        IDisposable Enter();
        void Leave();
    }
}
