/*
 * Enumerates call states: outgoing and incoming ring, in progress, local hold, and four pending
 * states.
 */
namespace GaldeviaOneXV3Integration
{
    /// <summary>
    /// CallState enum
    /// </summary>
    public enum CallState
    {
        OutgoingRing,
        IncomingRing,
        InProgress,
        OnLocalHold,
        FinishPending,
        InProgressPending,
        OnHoldPending,
        IncomingRingInProgressPending,
    }
}
