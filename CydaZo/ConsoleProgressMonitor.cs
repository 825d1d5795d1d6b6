/*
 * Prints firmware update progress to the console, writing one line per callback, such as "40%
 * updating..". One shared Instance is exposed, and Failed reports a failed state at 100% through
 * it.
 */
using System;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;

namespace CydaZo
{
	internal class ConsoleProgressMonitor : IProgressMonitor
	{
		public static readonly ConsoleProgressMonitor Instance = new ConsoleProgressMonitor();

		public void ProgressChanged(int percentage, ProgressState state)
		{
			// A state not listed below prints nothing.
			switch (state)
			{
				case ProgressState.Starting:
					Console.WriteLine($"{percentage}%  starting..");
					break;
				case ProgressState.Updating:
					Console.WriteLine($"{percentage}%  updating..");
					break;
				case ProgressState.Complete:
					Console.WriteLine($"{percentage}%  complete");
					break;
				case ProgressState.Failed:
					Console.WriteLine($"{percentage}%  failed");
					break;
				case ProgressState.AlreadyUpToDate:
					Console.WriteLine($"{percentage}%  already up-to-date");
					break;
			}
		}

		internal static void Failed()
		{
			Instance.ProgressChanged(100, ProgressState.Failed);
		}
	}
}
