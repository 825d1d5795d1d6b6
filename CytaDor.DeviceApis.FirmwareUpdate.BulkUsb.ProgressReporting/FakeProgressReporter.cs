/*
 * Reports progress by elapsed time alone: the duration is split into 100 equal steps, and each
 * percent is reported once its share of time has passed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting
{
    internal class FakeProgressReporter : ICancellableProgressReporter
    {

        private readonly IStageProgressReporter progressReporter;

        private FakeProgressReporter(IStageProgressReporter progressReporter)
        {
            this.progressReporter = progressReporter;
        }

        public static ICancellableProgressReporter CreateProgressReporter(IStageProgressReporter progressReporter)
        {
            return new FakeProgressReporter(progressReporter);
        }

        public async Task ReportProgressAsync(TimeSpan duration, CancellationToken token)
        {
            // For 10 seconds the interval is 100 ms, so 50% is reported at 5 seconds. A zero
            // duration makes every wait non-positive, so nothing is reported.
            var interval = TimeSpan.FromTicks(duration.Ticks / 100);

            var sw = Stopwatch.StartNew();
            var percent = 0;

            while (percent <= 100)
            {
                var waitTime = TimeSpan.FromTicks(interval.Ticks * percent) - sw.Elapsed;

                // A percent whose time has already passed is skipped, so 0% is never reported.
                // Cancellation is checked only here and the delay ignores the token, so the method
                // returns quietly at the next step after cancellation.
                if (waitTime > TimeSpan.Zero)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    await Task.Delay(waitTime);

                    progressReporter.ReportProgress(percent);
                }

                percent++;
            }
        }
    }
}
