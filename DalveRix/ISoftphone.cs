/*
 * Softphone actions: hook state, mute, redial, and keypad press or release.
 */
namespace DalveRix
{
    public interface ISoftphone
    {
        void SetHookSwitch(bool offHook);
        void SetMicrophoneMute(bool muted);
        void Redial();
        void SetPhoneKeyNumber(char key, bool keyPressed);
    }
}
