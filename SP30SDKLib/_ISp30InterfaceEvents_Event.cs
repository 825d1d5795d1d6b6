/*
 * Gives .NET code the twenty events of the SP30 object's outgoing interface; Sp30Interface
 * inherits this interface, so handlers can be attached through that type. The runtime builds each
 * event from the named provider class. ComVisible(false) keeps the interface itself hidden from
 * COM clients, and FHidden hides it in the type library.
 */
namespace SP30SDKLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The .NET events of the outgoing interface _ISp30InterfaceEvents; the event provider connects
    /// them to the COM object's connection point.
    /// </summary>
    [ComEventInterface(typeof(_ISp30InterfaceEvents), typeof(_ISp30InterfaceEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _ISp30InterfaceEvents_Event
    {
        /// <summary>
        /// An event added to this list must also get an explicit implementation in
        /// _ISp30InterfaceEvents_EventProvider, which implements this interface, or the provider no
        /// longer compiles. It should also get a matching extern event on Sp30InterfaceClass, kept
        /// in the same order.
        /// </summary>
        event _ISp30InterfaceEvents_OnLineStatusChangeEventHandler OnLineStatusChange;

        event _ISp30InterfaceEvents_OnCommandResponseEventHandler OnCommandResponse;

        event _ISp30InterfaceEvents_OnToneChangeEventHandler OnToneChange;

        event _ISp30InterfaceEvents_OnInitResponseEventHandler OnInitResponse;

        event _ISp30InterfaceEvents_OnCidNotifyEventHandler OnCidNotify;

        event _ISp30InterfaceEvents_OnEndNotifyEventHandler OnEndNotify;

        event _ISp30InterfaceEvents_OnPresenceStatusChangeEventHandler OnPresenceStatusChange;

        event _ISp30InterfaceEvents_OnLampStatusChangeEventHandler OnLampStatusChange;

        event _ISp30InterfaceEvents_OnDispChangeEventHandler OnDispChange;

        event _ISp30InterfaceEvents_OnCommandResponseStringEventHandler OnCommandResponseString;

        event _ISp30InterfaceEvents_OnPlaySoundStatusChangeEventHandler OnPlaySoundStatusChange;

        event _ISp30InterfaceEvents_OnBtnCtrlResultEventHandler OnBtnCtrlResult;

        event _ISp30InterfaceEvents_OnBtnCtrlStatusEventHandler OnBtnCtrlStatus;

        event _ISp30InterfaceEvents_OnOtherPartyListResponseEventHandler OnOtherPartyListResponse;

        event _ISp30InterfaceEvents_OnOtherPartyInfoResponseEventHandler OnOtherPartyInfoResponse;

        event _ISp30InterfaceEvents_OnUnreadShortMessageResultEventHandler OnUnreadShortMessageResult;

        event _ISp30InterfaceEvents_OnStartCompleteEventHandler OnStartComplete;

        event _ISp30InterfaceEvents_OnRawLampInfoEventHandler OnRawLampInfo;

        event _ISp30InterfaceEvents_OnRawLampStatusChangeEventHandler OnRawLampStatusChange;

        event _ISp30InterfaceEvents_OnReceivedShortMessageEventHandler OnReceivedShortMessage;
    }
}
