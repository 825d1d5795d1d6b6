using System;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Logging;

using ValmeRen;

/// <summary>
/// The call actions from the Sametime connection, the headset's buttons, and the device state that
/// follows the call.
/// </summary>
internal sealed partial class CallController
{
	#region Local variables

	/// <summary>
	/// How long the dial pad key presses on the headset may pause before the Sametime window is
	/// brought to the front.
	/// </summary>
	private const int DialpadShowDelayMs = 1000;

	/// <summary>
	/// True while the headset rings for the incoming call _ringingCallId.
	/// </summary>
	private bool _ringing;
	private string _callerId = string.Empty;

	#endregion

	public static CallController GetInstance()
	{
		return _instance;
	}

	/// <summary>
	/// Button presses reach the softphone only while it is in focus, or while the device is locked
	/// for one of its calls.
	/// </summary>
	public void Enable(bool enabled)
	{
		_enabled = enabled;
	}

	/// <summary>
	/// The connection that receives the headset's call requests; null while the plugin has not
	/// set up or has torn down the connection, which ends any call the device still follows.
	/// </summary>
	public void SetSoftphone(ISoftphoneCallbacks softphone)
	{
		_softphone = softphone;
		if (softphone == null)
		{
			if (_activeCallId != null)
			{
				QueueCallEvent(CallInfo.CallState.FinishPending, _activeCallId);
				EndCall();
			}
			return;
		}
		if (_telephonyDevice != null)
		{
			softphone.NotifyDeviceName(_telephonyDevice.Name);
		}
	}

	/// <summary>
	/// The headset that follows the calls; null when none is attached.
	/// </summary>
	public void SetTelephonyDevice(ITelephonyDevice telephonyDevice)
	{
		if (_telephonyDevice != null)
		{
			_telephonyDevice.ButtonInput -= OnButtonInput;
		}
		_telephonyDevice = telephonyDevice;
		if (telephonyDevice != null)
		{
			telephonyDevice.ButtonInput += OnButtonInput;
		}
		if (_softphone != null)
		{
			_softphone.NotifyDeviceName(telephonyDevice == null ? string.Empty : telephonyDevice.Name);
		}
		// A new device takes on the state of the call in progress.
		_setTimer.Change(0, Timeout.Infinite);
	}

	#region Actions from Sametime

	public void IncomingCallAction(string imId, string callerId)
	{
		if (_activeCallId != null && _activeCallId != imId)
		{
			// A second call while one is in progress does not ring the headset.
			QueueCallEvent(CallInfo.CallState.IncomingRing, imId);
			return;
		}
		bool firstTimeRun = _activeCallId == null;
		_activeCallId = imId;
		_ringingCallId = imId;
		_ringing = true;
		_callerId = callerId;
		QueueCallEvent(CallInfo.CallState.IncomingRing, imId, firstTimeRun);
	}

	/// <summary>
	/// An outgoing call rings at the far end: the headset's audio is open from now on.
	/// </summary>
	public void RingingAction(string imId)
	{
		if (_activeCallId != null && _activeCallId != imId)
		{
			QueueCallEvent(CallInfo.CallState.OutgoingRing, imId);
			return;
		}
		bool firstTimeRun = _activeCallId == null;
		_activeCallId = imId;
		_callActive = true;
		QueueCallEvent(CallInfo.CallState.OutgoingRing, imId, firstTimeRun);
	}

	public void ConnectAction(string imId, string callerNumber)
	{
		if (_activeCallId != null && _activeCallId != imId)
		{
			QueueCallEvent(CallInfo.CallState.InProgressPending, imId);
			return;
		}
		bool firstTimeRun = _activeCallId == null;
		_activeCallId = imId;
		_callActive = true;
		_ringing = false;
		_ringingCallId = string.Empty;
		QueueCallEvent(CallInfo.CallState.InProgress, imId, firstTimeRun);
	}

	public void DisconnectAction(string imId, string callerNumber)
	{
		QueueCallEvent(CallInfo.CallState.FinishPending, imId);
		if (imId == _activeCallId)
		{
			EndCall();
		}
	}

	/// <summary>
	/// An incoming call was declined, in Sametime or because it got no answer in time.
	/// </summary>
	public void DeclineAction(string imId, string callerNumber)
	{
		QueueCallEvent(CallInfo.CallState.FinishPending, imId);
		if (imId == _activeCallId && !_callActive)
		{
			EndCall();
		}
	}

	public void AnsweredIncomingCallAction(string imId, bool answered)
	{
		if (answered)
		{
			ConnectAction(imId, string.Empty);
			return;
		}
		DeclineAction(imId, string.Empty);
	}

	#endregion

	#region Headset buttons

	private void OnButtonInput(object sender, ButtonInputEventArgs args)
	{
		ITelephonyDevice device = sender as ITelephonyDevice;
		ISoftphoneCallbacks softphone = _softphone;
		if (device == null || softphone == null || (!_enabled && !device.IsLocked))
		{
			return;
		}
		// A press without a value counts as pressed.
		bool pressed = args.Value.GetValueOrDefault(true);
		Logger.Write(string.Format("Sametime button {0} = {1}", args.Button, pressed));
		switch (args.Button)
		{
			case ButtonId.HookSwitch:
				if (pressed && _ringing)
				{
					// Off hook answers the ringing call.
					softphone.NotifyStateChanged(true);
				}
				else if (!pressed && _callActive)
				{
					// On hook ends the call in progress.
					softphone.NotifyStateChanged(false);
				}
				break;
			case ButtonId.RejectCall:
				if (_ringing)
				{
					softphone.NotifyStateChanged(false);
				}
				break;
			case ButtonId.PhoneKey0:
			case ButtonId.PhoneKey1:
			case ButtonId.PhoneKey2:
			case ButtonId.PhoneKey3:
			case ButtonId.PhoneKey4:
			case ButtonId.PhoneKey5:
			case ButtonId.PhoneKey6:
			case ButtonId.PhoneKey7:
			case ButtonId.PhoneKey8:
			case ButtonId.PhoneKey9:
			case ButtonId.PhoneKeyStar:
			case ButtonId.PhoneKeyPound:
				// Dialling on the headset shows Sametime's dial pad once the presses pause.
				_dialpadShowTimer.Change(DialpadShowDelayMs, Timeout.Infinite);
				break;
		}
	}

	#endregion

	#region Device state

	/// <summary>
	/// Records the event for the set timer and arms it, so the device is written on the timer's
	/// thread, not on the socket's or the device's.
	/// </summary>
	private void QueueCallEvent(CallInfo.CallState state, string imId, bool firstTimeRun = false)
	{
		lock (_callQueue)
		{
			_callQueue.Add(new CallInfo(_activeCallId, state, imId, firstTimeRun));
		}
		_setTimer.Change(0, Timeout.Infinite);
	}

	private void EndCall()
	{
		_activeCallId = null;
		_callActive = false;
		_ringing = false;
		_callerId = string.Empty;
		_ringingCallId = string.Empty;
	}

	/// <summary>
	/// Logs the queued call events and sets the device to the current call: locked with ringer and
	/// hook state while a call is known, unlocked otherwise.
	/// </summary>
	private void SetTimerCallback(object state)
	{
		lock (_callQueue)
		{
			foreach (CallInfo callInfo in _callQueue)
			{
				Logger.Write(callInfo.ToString());
			}
			_callQueue.Clear();
		}
		ITelephonyDevice device = _telephonyDevice;
		if (device == null)
		{
			return;
		}
		try
		{
			if (_activeCallId != null)
			{
				if (!device.IsLocked)
				{
					device.Lock();
				}
				if (_ringing)
				{
					device.SetRinger(true, _callerId);
				}
				else
				{
					device.SetRinger(false);
				}
				device.SetHookState(_callActive);
			}
			else if (device.IsLocked)
			{
				device.SetRinger(false);
				device.SetHookState(false);
				device.Unlock();
			}
		}
		catch (Exception e)
		{
			// The device may be gone; the next device set takes the call state on.
			Logger.Write("Sametime device state not set: " + e.Message);
		}
	}

	private void DialpadShowTimerCallback(object state)
	{
		ISoftphoneCallbacks softphone = _softphone;
		if (softphone != null && _callActive)
		{
			softphone.NotifyRefresh();
		}
	}

	#endregion
}
