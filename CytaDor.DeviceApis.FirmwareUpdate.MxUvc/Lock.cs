using System;
using System.Threading;

namespace CytaDor.DeviceApis.FirmwareUpdate.MxUvc
{
    /// <summary>
    /// A mutual-exclusion lock that no thread owns: the holder may await while holding it and release
    /// it from another thread. Enter waits until the lock is free and returns the hold, which
    /// releases it when disposed. Once the lock is disposed, Enter no longer waits, so late callers
    /// go on to see that their owner is disposed.
    /// </summary>
    public sealed class Lock : IDisposable
    {
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        private volatile bool disposed;

        public IDisposable Enter()
        {
            if (disposed)
            {
                return new Hold(null);
            }

            semaphore.Wait();
            return new Hold(this);
        }

        public void Dispose()
        {
            disposed = true;
        }

        private void Release()
        {
            semaphore.Release();
        }

        private sealed class Hold : IDisposable
        {
            private Lock owner;

            public Hold(Lock owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref owner, null)?.Release();
            }
        }
    }
}
