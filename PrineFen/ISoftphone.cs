using System;

namespace PrineFen
{
    /// <summary>
    /// The softphone as CallManager drives it. CallManager holds it only while connected
    /// (SetSoftphone), so every request here goes to a live softphone connection.
    /// </summary>
    internal interface ISoftphone
    {
        event EventHandler<BriaClient.OnAudioDeviceStatusUpdateArgs> OnAudioDeviceStatusUpdate;

        event EventHandler<BriaClient.OnSoftphoneNameUpdateArgs> OnSoftphoneNameUpdate;

        /// <summary>
        /// Connects to the softphone; the window handle is kept for later reconnects.
        /// </summary>
        void Connect(IntPtr ourWindowHandle);

        void Disconnect();

        void AcceptCall(string incomingCallId);

        void RejectCall(string rejetcCallId);

        void Dial(string number);

        void ReDial(string redialNumber);

        void EndCall(string endCallId);

        void SetMicrophoneMute(bool muted);

        void SetCallOnHold(string holdCallId);

        void ResumeHeldCall(string resumeCallId);

        /// <summary>
        /// Sends the key as a DTMF tone on the active call.
        /// </summary>
        void SetPhoneKeyNumber(char key);

        void BringInFocus();

        /// <summary>
        /// Asks the softphone for its audio devices; the answer comes as OnAudioDeviceStatusUpdate.
        /// </summary>
        void GetAudioDevices();
    }
}
