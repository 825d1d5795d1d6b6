using ValmeRen;

namespace GaldeviaOneXV3Integration
{
    /// <summary>
    /// ICallManager interface
    /// </summary>
    public interface ICallManager
    {
        #region Properties

        /// <summary>
        /// The calls
        /// </summary>
        ICalls Calls { get; }

        /// <summary>
        /// The headset
        /// </summary>
        ITelephonyDevice Headset { get; set; }

        /// <summary>
        /// Is device busy
        /// </summary>
        bool IsDeviceBusy { get; }

        /// <summary>
        /// Is device idle busy
        /// </summary>
        bool IsDeviceIdleBusy { get; }

        /// <summary>
        /// Set presence enabled/disabled
        /// </summary>
        bool SetPresenceEnabled { get; set; }

        /// <summary>
        /// The softphone
        /// </summary>
        ISoftphone Softphone { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the headset raises an alarm event.
        /// </summary>
        void FromHeadsetFireAlarm();

        /// <summary>
        /// Called for the headset flash button.
        /// </summary>
        void FromHeadsetFlash();

        /// <summary>
        /// True means the headset went off hook, false means it went on hook.
        /// </summary>
        void FromHeadsetHookSwitch(bool offHook);

        /// <summary>
        /// Reports the headset idle/busy state, which is used for presence.
        /// </summary>
        void FromHeadsetIdleBusyChanged(bool idleBusy);

        /// <summary>
        /// Reports the headset line busy state.
        /// </summary>
        void FromHeadsetLineBusyChanged(bool lineBusy);

        /// <summary>
        /// Toggle request from the headset mute button.
        /// </summary>
        void FromHeadsetMicrophoneMute();

        /// <summary>
        /// From headset clear key
        /// </summary>
        /// <param name="keyPressed">Key pressed indication</param>
        void FromHeadsetPhoneKeyClear(bool keyPressed);

        /// <summary>
        /// From headset send number
        /// </summary>
        /// <param name="key">Number to send</param>
        /// <param name="keyPressed">Key pressed indication</param>
        void FromHeadsetPhoneKeyNumber(char key, bool keyPressed);

        /// <summary>
        /// Called when the headset asks to redial.
        /// </summary>
        void FromHeadsetRedial();

        /// <summary>
        /// Called when the headset rejects a ringing call.
        /// </summary>
        void FromHeadsetRejectCall();

        /// <summary>
        /// From softphone call ended
        /// </summary>
        /// <param name="callId">Call id</param>
        void FromSoftphoneCallEnded(string callId);

        /// <summary>
        /// From softphone call in progress
        /// </summary>
        /// <param name="callId">Call id</param>
        void FromSoftphoneCallInProgress(string callId);

        /// <summary>
        /// From softphone call on hold
        /// </summary>
        /// <param name="callId">Call id</param>
        void FromSoftphoneCallOnHold(string callId);

        /// <summary>
        /// From Callstate resumed
        /// </summary>
        void FromSoftphoneCallResumed(string callId);

        /// <summary>
        /// Notify incoming call
        /// </summary>
        /// <param name="callId">CallId</param>
        /// <param name="callerId">CallerId</param>
        void FromSoftphoneIncomingCall(string callId, string callerId, string conferenceId = null, string remotePartyNumber = null);

        /// <summary>
        /// From Softphone microphone mute
        /// </summary>
        /// <param name="mute">Mute indication</param>
        void FromSoftphoneMicrophoneMute(bool mute);

        /// <summary>
        /// From softphone outgoing call
        /// </summary>
        /// <param name="callId">Call id</param>
        /// <param name="calledNumber">calledNumber</param>
        void FromSoftphoneOutgoingCall(string callId, string calledNumber);

        /// <summary>
        /// Turns the headset busy light on when state is true.
        /// </summary>
        void SetBusyLight(bool state);

        /// <summary>
        /// Set callerid
        /// </summary>
        /// <param name="remotePartyName">Remote party name</param>
        /// <param name="remotePartyNumber">Remote party number</param>
        void SetCallerId(string remotePartyName, string remotePartyNumber);

        #endregion Methods
    }
}
