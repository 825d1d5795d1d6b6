/*
 * Callback taking whole percent done, current amount and total amount.
 */
using System.Diagnostics.CodeAnalysis;

namespace CytaDor.DeviceApis.LanvaRen.Extensions
{
	public delegate void ProgressEventHandler(int percent, int current, int total);
}
