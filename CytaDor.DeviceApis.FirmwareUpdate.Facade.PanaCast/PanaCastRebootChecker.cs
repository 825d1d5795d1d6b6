/*
 * Blocks a caller until a device with a given serial number answers a firmware-version query
 * again. A threading Timer polls at a fixed interval and sets an AutoResetEvent on the first
 * successful query. The timer is created stopped and is only started by WaitForRebootComplete. The
 * serial number is passed from the waiting caller to the timer callback through a field.
 */
using System;
using System.Threading;
using CytaDor.DeviceApis.PanaCast;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.PanaCast
{
    public class PanaCastRebootChecker : IPanaCastRebootChecker
    {
        private readonly IPanaCastApiFactory panaCastApiFactory;
        private readonly TimeSpan pollInterval;
        private readonly TimeSpan timeout;
        private readonly Timer rebootPollTimer;
        private readonly AutoResetEvent autoEvent;
        private bool disposedValue;
        private string serialNumber;

        public PanaCastRebootChecker(IPanaCastApiFactory panaCastApiFactory, TimeSpan pollInterval, TimeSpan timeout)
        {
            this.panaCastApiFactory = panaCastApiFactory;
            this.pollInterval = pollInterval;
            this.timeout = timeout;
            autoEvent = new AutoResetEvent(false);
            // An infinite due time and period create the timer disabled.
            rebootPollTimer = new Timer(RebootPollTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        public void WaitForRebootComplete(string serialNumber)
        {
            this.serialNumber = serialNumber;
            // The first poll runs one pollInterval after this call, not immediately.
            rebootPollTimer.Change(pollInterval, pollInterval);
            // WaitOne returns as soon as any poll succeeds; false means no poll succeeded within
            // the timeout.
            if (!autoEvent.WaitOne(timeout))
            {
                throw new RebootTimeoutException();
            }
        }

        private void RebootPollTimer_Elapsed(object state)
        {
            // Every failure, such as the device still being absent during its reboot, is ignored
            // so that the next tick can try again.
            try
            {
                using (var api = panaCastApiFactory.CreateApi())
                {
                    // The returned value is discarded; only the absence of an exception matters.
                    _ = api.GetFirmwareVersion(serialNumber).FirmwareVersion;
                    autoEvent.Set();
                }
            }
            catch (Exception)
            {
            }
        }

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    rebootPollTimer.Dispose();
                    autoEvent.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
