/*
 * Exposes handset control to COM under a fixed GUID, and gives each method an explicit DispId.
 */
using System.Runtime.InteropServices;

namespace DalveRix
{
    [GuidAttribute("80607B78-F20A-423A-802C-8D2E75183893")]
    public interface IHidHandset
    {
        /// <summary>
        /// Late-bound IDispatch callers invoke these methods by the numbers 1 to 13, so renumbering
        /// or reusing one breaks those callers.
        /// </summary>
        [DispId(1)]
        void InitDevice();

        [DispId(2)]
        void StartDevice();

        [DispId(3)]
        void StopDevice();

        [DispId(4)]
        void SetDeviceOnHookOff();

        [DispId(5)]
        void SetMuteOff();

        [DispId(6)]
        void SetMuteOn();

        [DispId(7)]
        void SetMsgWaitOff();

        [DispId(8)]
        void SetMsgWaitOn();

        [DispId(9)]
        void SetRingerOn();

        [DispId(10)]
        void SetRingerOff();

        [DispId(11)]
        void SetSpeakerOn();

        [DispId(12)]
        void SetSpeakerOff();

        [DispId(13)]
        void SetDeviceOffHook();
    }
}
