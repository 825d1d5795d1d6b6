/// <summary>
/// A queued call event.
/// </summary>
internal sealed class CallInfo
{
    private string _activeCallLotusNotesId;
    private CallState _queuedCallState;
    private string _queuedCallLotusNotesId;
    private bool _firstTimeRun;

    /// <summary>
    /// Stores the four values exactly as given; nothing is checked, so null ids stay null.
    /// </summary>
    public CallInfo(string activeCallLotusNotesId, CallState queuedCallState,
        string queuedCallLotusNotesId, bool firstTimeRun)
    {
        _activeCallLotusNotesId = activeCallLotusNotesId;
        _queuedCallState = queuedCallState;
        _queuedCallLotusNotesId = queuedCallLotusNotesId;
        _firstTimeRun = firstTimeRun;
    }

    #region ToString

    /// <summary>
    /// The format string receives three arguments; the firstTimeRun flag is not part of the text.
    /// </summary>
    public override string ToString()
    {
        return string.Format(StringTable.Get(-1650369040), _activeCallLotusNotesId, _queuedCallState, _queuedCallLotusNotesId);
    }

    #endregion

    #region CallState

	/// <summary>
	/// States a call can be in.
	/// </summary>
	public enum CallState
	{
		/// <summary>
		/// No explicit values are given, so the members take 0 to 7 in declaration order, and
		/// OutgoingRing is the enum's default value.
		/// </summary>
		OutgoingRing,
		IncomingRing, 
		InProgress,
		OnHold,
		FinishPending,
		InProgressPending,
		OnHoldPending,
		IncomingRingInProgressPending
	};

    #endregion
}
