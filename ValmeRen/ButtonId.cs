/*
 * Public button identifiers raised through ButtonInput; TelephonyDevice fills them by member name
 * from the internal button enum.
 */
namespace ValmeRen
{
  public enum ButtonId
  {
    HookSwitch = 0,
    MicMute = 1,
    Redial = 2,
    RejectCall = 3,
    Flash = 4,
    FireAlarm = 5,
    SpeakerPhone = 6,
    VoiceMail = 7,
    PhoneKey0 = 8,
    PhoneKey1 = 9,
    PhoneKey2 = 10,
    PhoneKey3 = 11,
    PhoneKey4 = 12,
    PhoneKey5 = 13,
    PhoneKey6 = 14,
    PhoneKey7 = 15,
    PhoneKey8 = 16,
    PhoneKey9 = 17,
    PhoneKeyStar = 18,
    PhoneKeyPound = 19,
    PhoneKeyClear = 20,
    SpeedDial = 21,
    /// <summary>
    /// Custom buttons start at 101, apart from the fixed keys numbered 0 to 21.
    /// </summary>
    CustomButton1 = 101,
    CustomButton2 = 102,
    CustomButton3 = 103
  }
}
