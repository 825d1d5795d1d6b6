/*
 * Defines what callers can use on a USB HID telephony device. Callers read capability flags before
 * relying on a feature, read current state through the Is properties, and push call state to the
 * device with the Set methods. Changes the device reports come back through three events: button
 * presses, state changes and battery changes. The enums name the buttons, the states and the
 * stored phone numbers, and the small classes carry event data or a battery snapshot.
 * Implementations are disposable.
 */
using System;

namespace UsbHidTelephonyDevice
{
  /// <summary>
  /// Members without an explicit value are numbered 0 to 23 in declaration order, so inserting or
  /// reordering one shifts every later standard button.
  /// </summary>
  public enum ButtonId
  {
    HookSwitch,
    MicMute,
    Redial,
    RejectCall,
    Flash,
    FireAlarm,
    SpeakerPhone,
    VoiceMail,
    PhoneKey0,
    PhoneKey1,
    PhoneKey2,
    PhoneKey3,
    PhoneKey4,
    PhoneKey5,
    PhoneKey6,
    PhoneKey7,
    PhoneKey8,
    PhoneKey9,
    PhoneKeyStar,
    PhoneKeyPound,
    PhoneKeyClear,
    SpeedDial,
    VolumeUp,
    VolumeDown,
    /// <summary>
    /// The custom buttons have fixed values, which leaves a gap after VolumeDown, so adding
    /// standard buttons does not change their numbers.
    /// </summary>
    CustomButton1 = 101,
    CustomButton2 = 102,
    CustomButton3 = 103,
  }

  /// <summary>
  /// Each state is reported through StateChangeEventArgs together with a plain bool, so every state
  /// here is either on or off.
  /// </summary>
  public enum StateId
  {
    LineBusy,
    AudioLink,
    CommunicationLink,
    OutOfRange,
    IdleBusy,
    HeadsetDocked,
    HeadsetQDConnected,
    HeadsetJackConnected,
  }

  public class BatteryStatus
  {
    public int LevelInPercent { get; set; }
    public bool Charging { get; set; }
    public bool BatteryLow { get; set; }
  }

  public class ButtonInputEventArgs : EventArgs
  {
    public ButtonId Button { get; set; }
    /// <summary>
    /// Nullable, unlike StateChangeEventArgs.Value, so handlers must cope with a button event that
    /// carries no true or false value.
    /// </summary>
    public bool? Value { get; set; }
  }

  public class StateChangeEventArgs : EventArgs
  {
    public StateId State { get; set; }
    public bool Value { get; set; }
  }

  /// <summary>
  /// Carries the same three fields as BatteryStatus, for pushed changes rather than a queried
  /// snapshot.
  /// </summary>
  public class BatteryChangeEventArgs : EventArgs
  {
    public int LevelInPercent { get; set; }
    public bool Charging { get; set; }
    public bool BatteryLow { get; set; }
  }

  public enum PhoneNumberId
  {
    // If these codes are changed from this value then make corresponding changes in both GN8120 & ZALVALIX code
    FIRE_ALARM_NUMBER = 0, 
    /// <summary>
    /// Implicitly 1, and SPEED_DIAL_NUMBER is implicitly 2, so reordering these members changes the
    /// codes just as editing the explicit 0 would.
    /// </summary>
    VOICE_MAIL_NUMBER,
    SPEED_DIAL_NUMBER 
  }

  public interface ITelephonyDevice : IDisposable
  {
    int ProductId { get; }
    string Name { get; }
    string AudioDeviceName { get; }
    System.Version FirmwareVersion { get; }
    string UsbDevicePath { get; }
    string DeviceInstanceId { get; }
    string SerialNumber{get;}

    bool HasProprietaryHidTelephonyInterface { get; }
    bool IsLyncCompliant { get; }

    bool IsInBandRingerSupported{get;}
    bool IsOutBandRingerSupported{get;}
    /// <summary>
    /// The only settable capability-related property; the two Supported flags above tell which
    /// ringer modes a caller may choose.
    /// </summary>
    bool UseInBandRinger{get;set;}

    bool IsHookStateSupported { get; }
    bool IsMicrophoneMuteSupported { get; }
    bool IsCallOnHoldSupported { get; }
    bool IsCallerIdSupported { get; }
    bool IsBatteryStatusSupported { get; }
    bool IsLineBusySupported { get; } // LYNC busy light
    bool IsOutOfRangeSupported { get; }
    bool IsSetBusylightSupported { get; }
    bool IsAudioLinkSupported { get; }
    bool IsMessageWaitingSupported { get; }
    bool IsQDConnectionStateSupported{get;}
    bool IsJackConnectionStateSupported{get;}
    /// <summary>
    /// Reports the current link state, unlike the Supported flags, which only say whether the
    /// feature exists.
    /// </summary>
    bool IsAudioLinkOpen{get;}
    bool IsCommunicationLinkSupported{get;}
    bool IsCommunicationLinkOpen{get;}

    event EventHandler<ButtonInputEventArgs> ButtonInput;
    event EventHandler<StateChangeEventArgs> StateChanged;
    event EventHandler<BatteryChangeEventArgs> BatteryStatusChanged;

    bool IsMicrophoneMuted { get; }
    bool IsRinging { get; }
    bool IsOffHook { get; }
    bool IsOnHold { get; }
    bool IsLineBusy { get; }
    bool IsOutOfRange { get; }
    bool IsBusylightOn { get; }
    bool IsHeadsetDocked{get;}
    bool IsHeadsetQDConnected{get;}
    bool IsHeadsetJackConnected{get;}
    bool IsLocked{get;}
    bool Lock();
    void Unlock();
    void SetHookState( bool offHook );
    void SetAudioLinkState(bool linkOpen);
    void SetCommunicationLinkState(bool linkOpen);
    void SetMicrophoneMuted( bool muted );
    void SetRinger( bool ringing );
    /// <summary>
    /// The overloads let a ring start with caller id text or without a ring tone; SetCallerId can
    /// also send the id on its own.
    /// </summary>
    void SetRinger( bool ringing, string callerId );
    void SetRinger( bool ringing, bool noRingTone);
    void SetCallerId( string callerId );
    void SetCallOnHold( bool onHold );
    void SetMessageWaiting(bool msgWaiting);
    void SetBusylightState( bool on );
    BatteryStatus GetBatteryStatus(); // not all devices support querying battery status - only polling

    string GetPhoneNumber(PhoneNumberId id) ;

    void SelectProprietaryHidTelephonyInterface();
  }
}
