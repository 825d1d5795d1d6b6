namespace GaldeviaOneXV3Integration
{
    /// <summary>
    /// CallDirection enum
    /// </summary>
    public enum CallDirection
    {
        /// <summary>
        /// Set when the call is created and used to tell incoming calls from outgoing ones.
        /// </summary>
        IncomingCall,
        OutgoingCall
    }
}
