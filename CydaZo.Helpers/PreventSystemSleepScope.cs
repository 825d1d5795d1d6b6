/*
 * Keeps Windows from going to sleep for as long as an instance is alive. Every 30 seconds,
 * starting 30 seconds after construction, a timer tells the system that it is required. Dispose
 * stops and disposes the timer, then calls SetThreadExecutionState with ES_CONTINUOUS alone, which
 * clears the system-required request so sleep is allowed again. The disposed flag makes repeated
 * Dispose calls do nothing.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace CydaZo.Helpers
{
    internal sealed class PreventSystemSleepScope : IDisposable
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        
        private readonly Timer keepAwakeTimer;
        
        private bool disposed;
        
        public PreventSystemSleepScope()
        {
            var timerInterval = TimeSpan.FromSeconds(30);
            keepAwakeTimer = new Timer(OnTimerTick, this, timerInterval, timerInterval);
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            
            keepAwakeTimer.Change(Timeout.Infinite, Timeout.Infinite);
            keepAwakeTimer.Dispose();
            SetThreadExecutionState(ES_CONTINUOUS);
            disposed = true;
            GC.SuppressFinalize(this);
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        private static void OnTimerTick(object sender)
        {
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
        }
    }
}
