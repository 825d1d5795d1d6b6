namespace GaldeviaOneXIntegration_Part.Integration
{
    /// <summary>
    /// Holds a call id and its GaldeviaCallState; the class does not check either value.
    /// </summary>
    internal class CallStateHelper
    {
        public int CallId { get; set; }

        public GaldeviaCallState CallState { get; set; }

        public CallStateHelper(int callId, GaldeviaCallState callState)
        {
            this.CallId = callId;
            this.CallState = callState;
        }
    }
}
