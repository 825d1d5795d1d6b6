/*
 * State kinds raised through StateChanged, each mapped by name from the internal enum.
 */
namespace ValmeRen
{
  public enum StateId
  {
    LineBusy = 0,
    AudioLink = 1,
    CommunicationLink = 2,
    OutOfRange = 3,
    IdleBusy = 4,
    HeadsetDocked = 5,
    HeadsetQDConnected = 6,
    HeadsetJackConnected = 7
  }
}
