namespace PrineFen
{
    /// <summary>
    /// Direction of a call, fixed when CallManager creates it.
    /// </summary>
    internal enum CallType
    {
        IncomingCall,
        OutgoingCall,
    }
}
