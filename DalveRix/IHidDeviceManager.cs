/*
 * Declares an interface with a fixed GUID, so COM interop sees the same interface ID wherever it
 * is used. Its members fall into three groups: setters for handset indicator states, a pair for
 * loading and closing devices, and calls for phone events such as hook, keypad, navigation and
 * volume.
 */
using System.Runtime.InteropServices;
namespace DalveRix
{
    [GuidAttribute("10315D60-2CE6-467F-B77C-276FC8E0E79A")]
    interface IHidDeviceManager
    {
        void Init();

        void SetHandsetMuteOff();

        void SetHandsetMuteOn();

        void SetHandsetMsgWaitOn();

        void SetHandsetMsgWaitOff();

        void SetHandsetRingerOn();

        void SetHandsetRingerOff();

        void LoadHidDevices();

        void CloseHidDevices();

        /// <summary>
        /// [In] marshals the key only from caller to callee, so nothing is copied back.
        /// </summary>
        void DtmfKeyDown([In] byte key);

        void DtmfKeyUp([In] byte key);

        void HookSwitchDown();

        void HookSwitchUp();

        void SpeakerOn();

        void SpeakerOff();

        void MuteOn();

        void MuteOff();

        void NavUp();

        void NavDown();

        void NavLeft();

        void NavRight();

        void NavSelect();

        void SpeedDial([In] int key);

        void ReDial();

        void RingerOff();

        void VolumeUp();

        void VolumeDown();

        void SetHandsetSpeakerOff();

        void SetHandsetSpeakerOn();

        void SetHandsetOnHook();

        void SetHandsetOffHook();

        void EndCall();
    };
}
