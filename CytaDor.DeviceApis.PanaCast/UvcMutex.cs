/*
 * Wraps a named Global mutex so every process on the machine using this name takes turns on the
 * device. The constructor opens or creates the mutex without taking ownership. Enter blocks
 * without a timeout, and release happens through either the returned MutexContext or Leave. Each
 * release must match one acquire on the owning thread.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace CytaDor.DeviceApis.PanaCast
{
    public sealed class UvcMutex : IUvcMutex
    {
        private const string UvcMutexName = @"Global\Fenlario_UvcExtensionUnitMutex";

        private readonly Mutex mutex;

        public UvcMutex()
        {
            // Everyone gets full control, so processes running under different accounts can all
            // open and wait on the same mutex.
            var everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var allAccessRule = new MutexAccessRule(everyoneSid, MutexRights.FullControl, AccessControlType.Allow);
            var mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(allAccessRule);

            mutex = new Mutex(false, UvcMutexName, out bool _, mutexSecurity);
        }

        public IDisposable Enter()
        {
            // An abandoned mutex, whose previous owner thread ended without releasing it, is still
            // acquired by this wait. The lock is therefore held, and the returned context must
            // release it.
            try
            {
                mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
            }

            return new MutexContext(mutex);
        }

        public void Leave()
        {
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// Closes only this handle; the named mutex lives on while other handles remain open.
        /// </summary>
        public void Dispose()
        {
            mutex.Close();
        }

        private sealed class MutexContext : IDisposable
        {
            private readonly Mutex mutex;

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
