/*
 * Turns counts into whole percentages and calls the handler only when the percent changes.
 */
namespace CytaDor.DeviceApis.LanvaRen.Extensions
{
	internal class ProgressMonitor
	{
		private readonly ProgressEventHandler _handler;

		private readonly int _totalToReport;

		private int lastReportedPercent;

		public ProgressMonitor(ProgressEventHandler handler, int total)
		{
			_handler = handler;
			_totalToReport = total;
			lastReportedPercent = -1;
		}

		public void SetCurrent(int current)
		{
			// The long math stops 100 times a large count from overflowing, and the total must be
			// nonzero. The -1 start makes the first call report; total 1000 with current 55 gives
			// 5.
			int percent = (int)(100L * current / _totalToReport);
			if (_handler != null && percent != lastReportedPercent)
			{
				lastReportedPercent = percent;
				_handler(percent, current, _totalToReport);
			}
		}
	}
}
