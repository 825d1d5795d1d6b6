/*
 * Declares the state of a single shared call controller: the attached telephony device, the
 * softphone callback link, an enabled flag, the active and ringing call ids, and a queue of
 * pending call events. The class derives from ContextBoundObject and carries the Synchronization
 * attribute, so the remoting context serializes calls that reach it from different threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Remoting.Contexts;

using ValmeRen;

/// <summary>
/// Holds the device, the softphone connection and the call state.
/// </summary>
[Synchronization]
internal sealed partial class CallController : ContextBoundObject
{
	#region Local variables

	private ITelephonyDevice _telephonyDevice;
	private ISoftphoneCallbacks _softphone;
	private bool _enabled;
	private string _activeCallId;
	private bool _callActive;
	private List<CallInfo> _callQueue;
	private System.Threading.Timer _setTimer;
	private System.Threading.Timer _dialpadShowTimer;
	private string _ringingCallId = string.Empty;

	#endregion

	#region Constructor

	private CallController()
	{
		_enabled = false;
		_callQueue = new List<CallInfo>();
		// Both timers are created stopped, with infinite due time and period, and fire only after
		// something calls Change on them.
		_setTimer = new System.Threading.Timer(new TimerCallback(SetTimerCallback),
			null, Timeout.Infinite, Timeout.Infinite);
		_dialpadShowTimer = new System.Threading.Timer(
			new TimerCallback(DialpadShowTimerCallback),
			null, Timeout.Infinite, Timeout.Infinite);
	}

	#endregion

	private static readonly CallController _instance = new CallController();
}
