namespace GaldeviaOneXIntegration_Part.Integration
{
    /// <summary>
    /// State of a call as CallManager tracks it. The pending states mark a request sent to the
    /// softphone that it has not yet confirmed.
    /// </summary>
    internal enum CallState
    {
        OutgoingRing,
        IncomingRing,
        InProgress,
        OnLocalHold,
        FinishPending,
        InProgressPending,
        OnHoldPending,
        IncomingRingInProgressPending
    }
}
