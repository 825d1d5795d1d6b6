namespace GaldeviaOneXIntegration_Part.Integration
{
    /// <summary>
    /// The softphone as CallManager drives it from headset buttons.
    /// </summary>
    internal interface ISoftphone
    {
        void AcceptCall(int callId);

        void RejectCall(int callId);

        void EndCall(int callId);

        void SetMicrophoneMute(bool muted);

        void SetCallOnHold(int callId);

        void ResumeHeldCall(int callId);

        void Dial(string number);
    }
}
