namespace GaldeviaOneXIntegration_Part.Integration
{
    /// <summary>
    /// Set when the call is created: whether it came in or was placed.
    /// </summary>
    internal enum CallType
    {
        IncomingCall,
        OutgoingCall
    }
}
