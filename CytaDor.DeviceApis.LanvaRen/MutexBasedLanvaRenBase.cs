/*
 * When AutoMutex is set, OnBeforeSendAsync enters a per-instance mutex and hands its result to the
 * base as state, and OnAfterSendAsync disposes that state, so each send is bracketed by the mutex.
 */
using System;
using System.Threading.Tasks;
using static CytaDor.DeviceApis.LanvaRen.Subcommand;

namespace CytaDor.DeviceApis.LanvaRen
{
	public abstract class MutexBasedGnProtocolBase : GnProtocolBase
	{
		private readonly GnpMutexOptions mutexOptions;
		private readonly GnpMutex gnpMutex = GnpMutex.CreateGnpMutex();

		protected MutexBasedGnProtocolBase(GnpMutexOptions mutexOptions) : base(GetTaskScheduler(mutexOptions))
		{
			this.mutexOptions = mutexOptions;
		}

		private static TaskScheduler GetTaskScheduler(GnpMutexOptions options)
		{
			// Static because it runs before the constructor body; AutoMutex gets its own
			// single-thread scheduler.
			return options.AutoMutex ? new SingleThreadTaskScheduler() : TaskScheduler.Current;

		}

		protected override Task<object> OnBeforeSendAsync()
		{
			if (!mutexOptions.AutoMutex)
			{
				return base.OnBeforeSendAsync();
			}

			return Task.FromResult<object>(gnpMutex.Enter());
		}

		protected override Task OnAfterSendAsync(object state)
		{
			if (mutexOptions.AutoMutex)
			{
				(state as IDisposable)?.Dispose();
			}

			return Task.CompletedTask;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// Disposed only on explicit disposal, after base cleanup.
				gnpMutex.Dispose();
			}
		}
	}
}
