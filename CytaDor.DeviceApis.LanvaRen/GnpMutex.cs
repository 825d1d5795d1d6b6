/*
 * Wraps a named machine-wide mutex so that separate processes take turns using a shared resource.
 * Construction opens or creates the mutex by name, with a rule giving every account full control,
 * and two factory methods supply fixed names. Enter waits up to a timeout and returns a handle
 * whose Dispose releases ownership, while Leave releases it directly. Pair each successful Enter
 * with exactly one of the two, on the thread that acquired it.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace CytaDor.DeviceApis.LanvaRen
{
    public class GnpMutexTimeoutException : Exception
    {
        public GnpMutexTimeoutException() : base("The GNP mutex could not be acquired in time")
        {
        }
    }

    /// Named system-wide mutex shared amongst all headset communication utilities to synchronize
    /// access to headsets configuration device(s).
    public sealed class GnpMutex : IGnpMutex, IDisposable
    {
        private const string GnpMutexName = "Global\\Fenlario_GNProtocolSyncMutex";
        private const string GnpLogFileMutexName = "Global\\Fenlario_GnpLogFileMutex";
        private readonly Mutex mutex;

        public GnpMutex(string mutexName)
        {
            MutexSecurity mutexSecurity = CreateMutexSecuritySettings();
            // Opens the mutex if another process already created it; otherwise creates it without
            // taking ownership. Whether it was newly created is discarded.
            mutex = new Mutex(false, mutexName, out bool _, mutexSecurity);
        }

        public static GnpMutex CreateGnpMutex()
        {
            return new GnpMutex(GnpMutexName);
        }

        public static GnpMutex CreateLogFileMutex()
        {
            return new GnpMutex(GnpLogFileMutexName);
        }

        static MutexSecurity CreateMutexSecuritySettings()
        {
            // The world SID lets processes under any user account open and wait on this same
            // mutex.
            var mutexAccessRule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl,
                AccessControlType.Allow
                );
            var mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(mutexAccessRule);
            return mutexSecurity;
        }

        static readonly TimeSpan DefaultMutexWait = TimeSpan.FromSeconds(15);

        public IDisposable Enter(TimeSpan maxWait)
        {
            // If a previous owner exited without releasing the mutex, WaitOne still gives
            // ownership to this thread, so the exception is swallowed and a context is returned as
            // normal.
            try
            {
                if (!mutex.WaitOne(maxWait))
                {
                    throw new GnpMutexTimeoutException();
                }
            }
            catch (AbandonedMutexException)
            {
                // just ignore abandoned mutex issues. Allow us to take the mutex :)
            }

            return new MutexContext(mutex);
        }

        public IDisposable Enter()
        {
            return Enter(DefaultMutexWait);
        }

        public void Leave()
        {
            mutex.ReleaseMutex();
        }

        public void Dispose()
        {
            mutex.Close();
        }

        private sealed class MutexContext : IDisposable
        {
            readonly Mutex mutex;

            public MutexContext(Mutex mutex)
            {
                this.mutex = mutex;
            }

            public void Dispose()
            {
                mutex.ReleaseMutex();
            }
        }
    }
}
