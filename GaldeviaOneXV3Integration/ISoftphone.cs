using System;

namespace GaldeviaOneXV3Integration
{
    /// <summary>
    /// ISoftphone interface
    /// </summary>
    public interface ISoftphone : IDisposable
    {
        #region Properties

        /// <summary>
        /// StatusMessageDelegate
        /// </summary>
        UpdateStatusMessageDelegate StatusMessageDelegate { get; set; }

        /// <summary>
        /// The callmanager
        /// </summary>
        ICallManager CallManager { get; set; }

        #endregion Properties
        #region Methods

        /// <summary>
        /// Called with the name of the newly selected audio device.
        /// </summary>
        void AudioDeviceChanged(string name);

        /// <summary>
        /// Called when the device used for call control changes, with its USB path.
        /// </summary>
        void CallControlDeviceChanged(string usbDevicePath, string device);

        /// <summary>
        /// Accept the call
        /// </summary>
        /// <param name="callId">Call id</param>
        void AcceptCall(string callId);

        /// <summary>
        /// Bring the softphone in focus
        /// </summary>
        void BringInFocus();

        /// <summary>
        /// Connect the softphone
        /// </summary>
        void Connect();

        /// <summary>
        /// Dial number
        /// </summary>
        /// <param name="number">Number to dial</param>
        void Dial(string number);

        /// <summary>
        /// Disconnect the softphone
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Dispose extended for COM
        /// </summary>
        /// <param name="disposing">Is disposing</param>
        void Dispose(bool disposing);

        /// <summary>
        /// End call
        /// </summary>
        /// <param name="callId">Call id</param>
        void EndCall(string callId);

        /// <summary>
        /// Reject the call
        /// </summary>
        /// <param name="callId">Call id</param>
        void RejectCall(string callId);

        /// <summary>
        /// Resume held call
        /// </summary>
        /// <param name="callId">Call id</param>
        void ResumeHeldCall(string callId);

        /// <summary>
        /// Chooses the given device as the active audio device in the softphone.
        /// </summary>
        void SetActiveDeviceOnSoftphone(string deviced);

        /// <summary>
        /// Set call on hold
        /// </summary>
        /// <param name="callId">Call id</param>
        void SetCallOnHold(string callId);

        /// <summary>
        /// Set microphone mute
        /// </summary>
        /// <param name="callId">Call id</param>
        /// <param name="muted">Muted indicator</param>
        void SetMicrophoneMute(string callId, bool muted);

        /// <summary>
        /// Sends number via dtmf to softphone
        /// </summary>
        /// <param name="key">The number to send</param>
        void SetPhoneKeyNumber(string callId, char key);

        /// <summary>
        /// Update the presence depending on phone status if something is going on we are unavailble otherwise available
        /// </summary>
        /// <param name="inActiveCall">Indicates a call is active</param>
        void UpdatePresence(bool inActiveCall);

        /// <summary>
        /// Sets availability = softphone.IsAVailable() && presence enabled on the callmanager
        /// </summary>
        void UpdatePresenceBasedOnSoftphoneAvailability();

        /// <summary>
        /// Update presence based on idlebusy
        /// Idle = available
        /// Busy = unavailable
        /// </summary>
        /// <param name="idleBusy"></param>
        void UpdatePresenceForIdleBusy(bool idleBusy);

        /// <summary>
        /// Lets callers check that the softphone is installed before they try to connect.
        /// </summary>
        bool IsSoftphoneInstalled();

        /// <summary>
        /// Asks the softphone for current calls so local call state can be resynchronised.
        /// </summary>
        void GetActiveCallStatus();

        #endregion Methods
    }

    /// <summary>
    /// UpdateStatusMessageDelegate
    /// </summary>
    /// <param name="msg"></param>
    public delegate void UpdateStatusMessageDelegate(string msg);
}
