/*
 * Public contract for a USB HID telephony headset. It exposes fixed identity and capability
 * values, live state queries, and commands that set hook, link, mute, ringer, hold and indicator
 * state. It also has two events, for button input and for state changes, and disposing it releases
 * the device.
 */
using System;

namespace ValmeRen
{
  public interface ITelephonyDevice : IDisposable
  {
    int ProductId { get; }
    string Name { get; }
    string AudioDeviceName { get; }
    Version FirmwareVersion { get; }
    string UsbDevicePath { get; }
    string DeviceInstanceId { get; }
    string SerialNumber { get; }
    bool HasProprietaryHidTelephonyInterface { get; }

    /// <summary>
    /// TelephonyDevice copies this flag and the Supported flags below, except
    /// IsSetBusylightSupported, once at construction, so they stay fixed for the instance.
    /// </summary>
    bool IsLyncCompliant { get; }

    bool IsInBandRingerSupported { get; }
    bool IsOutBandRingerSupported { get; }
    /// <summary>
    /// The only settable property in the contract.
    /// </summary>
    bool UseInBandRinger { get; set; }
    bool IsHookStateSupported { get; }
    bool IsMicrophoneMuteSupported { get; }
    bool IsCallOnHoldSupported { get; }
    bool IsCallerIdSupported { get; }
    bool IsLineBusySupported { get; }
    bool IsOutOfRangeSupported { get; }
    bool IsSetBusylightSupported { get; }
    bool IsAudioLinkSupported { get; }
    bool IsMessageWaitingSupported { get; }
    bool IsQDConnectionStateSupported { get; }
    bool IsJackConnectionStateSupported { get; }
    bool IsAudioLinkOpen { get; }
    bool IsCommunicationLinkSupported { get; }
    bool IsCommunicationLinkOpen { get; }
    bool IsMicrophoneMuted { get; }
    bool IsRinging { get; }
    bool IsOffHook { get; }
    bool IsOnHold { get; }
    bool IsLineBusy { get; }
    bool IsOutOfRange { get; }
    bool IsBusylightOn { get; }
    bool IsHeadsetDocked { get; }
    bool IsHeadsetQDConnected { get; }
    bool IsHeadsetJackConnected { get; }

    bool IsLocked { get; }
    bool Lock();
    void Unlock();
    void SetHookState(bool offHook);
    void SetAudioLinkState(bool linkOpen);
    void SetCommunicationLinkState(bool linkOpen);
    void SetMicrophoneMuted(bool muted);
    void SetRinger(bool ringing);
    /// <summary>
    /// The SetRinger overloads differ by their second argument: a caller ID string, or a flag that
    /// suppresses the ring tone.
    /// </summary>
    void SetRinger(bool ringing, string callerId);
    void SetRinger(bool ringing, bool noRingTone);
    void SetCallerId(string callerId);
    void SetCallOnHold(bool onHold);
    void SetMessageWaiting(bool msgWaiting);
    void SetBusylightState(bool on);
    /// <summary>
    /// Values outside the three PhoneNumberId members make TelephonyDevice throw ArgumentException.
    /// </summary>
    string GetPhoneNumber(PhoneNumberId id);
    void SelectProprietaryHidTelephonyInterface();

    // End-user events
    event EventHandler<ButtonInputEventArgs> ButtonInput;

    // Status events
    event EventHandler<StateChangeEventArgs> StateChanged;
  }
}
