/*
 * Selects which stored number GetPhoneNumber reads from the device.
 */
namespace ValmeRen
{
  public enum PhoneNumberId
  {
    FIRE_ALARM_NUMBER,
    VOICE_MAIL_NUMBER,
    SPEED_DIAL_NUMBER
  }
}
