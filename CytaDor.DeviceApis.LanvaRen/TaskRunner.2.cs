/*
 * Starts an async delegate on a caller-chosen TaskScheduler and awaits the unwrapped inner task,
 * so callers get the delegate's completion, exceptions and result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

internal static class TaskRunner
{
	public static async Task Run( Func<Task> theTask, TaskScheduler scheduler )
	{
		await Task.Factory.StartNew( theTask, CancellationToken.None, TaskCreationOptions.DenyChildAttach, scheduler ).Unwrap();
	}

	public static async Task< T > Run< T >( Func< Task< T > > theTask, TaskScheduler scheduler )
	{
		return await Task.Factory.StartNew( theTask, CancellationToken.None, TaskCreationOptions.DenyChildAttach, scheduler ).Unwrap();
	}
}
