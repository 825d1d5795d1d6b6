/*
 * Write settings: delete any existing file first, send most blocks as events with only block 0 and
 * every 100th waiting by default, report progress and allow cancellation.
 */
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace CytaDor.DeviceApis.LanvaRen.Extensions.Files
{
	public class FileWriteOptions : IProgressMonitor
	{
		public bool DeleteExistingFile { get; set; }

		public bool SendAsEvent { get; set; } = true;

		public ProgressEventHandler ProgressHandler { get; set; }

		public int SyncBlockCount { get; set; } = 100;

		public CancellationToken CancellationToken { get; set; } = CancellationToken.None;
	}
}
