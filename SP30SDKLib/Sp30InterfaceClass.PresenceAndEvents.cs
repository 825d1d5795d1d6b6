/*
 * Declares the SP30 coclass members that have no managed body: the runtime carries each extern
 * member marked InternalCall to the underlying COM object. The presence query is an explicit
 * member of ISP350_R5_Interface, so callers reach it only through a reference of that interface
 * type. Adding or removing a handler on any of the twenty events goes through the runtime rather
 * than through a field of this class.
 */
namespace SP30SDKLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The coclass's members that the other piece lacks: ISP350_R5_Interface's PresenceStatus
    /// accessor and the events of _ISp30InterfaceEvents_Event, which the runtime connects through
    /// the event provider.
    /// </summary>
    public partial class Sp30InterfaceClass
    {
        /// <summary>
        /// SpecialName marks this as the get accessor of PresenceStatus. The number is marshalled
        /// as a BSTR, and the major and minor values come back through the two out parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        extern int ISP350_R5_Interface.get_PresenceStatus([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber, out int pValMaj, out int pValMin);

        /// <summary>
        /// Like every event below, this has no add or remove body here. The runtime supplies them
        /// from the ComEventInterface of _ISp30InterfaceEvents_Event, so subscribing becomes a call
        /// into the event provider, and the handler runs when the COM object makes the matching
        /// outgoing call.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnLineStatusChangeEventHandler OnLineStatusChange;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnCommandResponseEventHandler OnCommandResponse;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnToneChangeEventHandler OnToneChange;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnInitResponseEventHandler OnInitResponse;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnCidNotifyEventHandler OnCidNotify;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnEndNotifyEventHandler OnEndNotify;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnPresenceStatusChangeEventHandler OnPresenceStatusChange;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnLampStatusChangeEventHandler OnLampStatusChange;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnDispChangeEventHandler OnDispChange;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnCommandResponseStringEventHandler OnCommandResponseString;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnPlaySoundStatusChangeEventHandler OnPlaySoundStatusChange;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnBtnCtrlResultEventHandler OnBtnCtrlResult;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnBtnCtrlStatusEventHandler OnBtnCtrlStatus;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnOtherPartyListResponseEventHandler OnOtherPartyListResponse;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnOtherPartyInfoResponseEventHandler OnOtherPartyInfoResponse;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnUnreadShortMessageResultEventHandler OnUnreadShortMessageResult;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnStartCompleteEventHandler OnStartComplete;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnRawLampInfoEventHandler OnRawLampInfo;

        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnRawLampStatusChangeEventHandler OnRawLampStatusChange;

        /// <summary>
        /// The last of the twenty events. The list is in the same order as in
        /// _ISp30InterfaceEvents_Event and its provider, which keeps the three easy to keep in step
        /// when an event is added.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _ISp30InterfaceEvents_OnReceivedShortMessageEventHandler OnReceivedShortMessage;
    }
}
