/*
 * Declares the COM event contract for the SP30 object and a matching managed delegate for each
 * event. A COM source raises an event by calling IDispatch::Invoke with a dispatch ID, and the
 * runtime routes that call to the interface method carrying the same DispId. Each of the twenty
 * interface methods has a delegate with the same parameters and marshaling, so a managed handler
 * can receive the event's arguments in order without conversion. The interface and the delegates
 * share no state.
 */
namespace SP30SDKLib
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Because the interface is dispatch-only, calls are matched by DispId rather than by vtable
    /// slot. Reordering members is harmless, but changing a DispId breaks delivery of that event.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [ComImport, Guid("CFF93CA4-8926-40E2-858B-EF070A94FE8E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ISp30InterfaceEvents
    {
        /// <summary>
        /// Runtime/InternalCall means there is no managed body; the runtime supplies the call path.
        /// PreserveSig keeps the void signature exactly as declared. The source object arrives as a
        /// COM interface pointer passed in one direction only.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1), PreserveSig]
        void OnLineStatusChange([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, int dwLineState, int dwLineNumber);
        [DispId(2), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnCommandResponse([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, int dwCommandNumber, int blResult, int dwLineNumber);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3), PreserveSig]
        void OnToneChange([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, int dwToneKindNumber);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), PreserveSig, DispId(4)]
        void OnInitResponse([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, int blResult);
        [DispId(5), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnCidNotify([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, [MarshalAs(UnmanagedType.BStr)] string bstrSenderNumber, int dwLineNumber);
        [PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)]
        void OnEndNotify([MarshalAs(UnmanagedType.Interface), In] Sp30Interface source, int dwResult);
        [DispId(7), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), PreserveSig]
        void OnPresenceStatusChange([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, [MarshalAs(UnmanagedType.BStr)] string bstrNumber, int dwMajStatus, int dwMinStatus);
        [PreserveSig, DispId(8), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnLampStatusChange([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, [MarshalAs(UnmanagedType.BStr)] string bstrLampState);
        [DispId(9), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnDispChange([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, [MarshalAs(UnmanagedType.BStr)] string bstrDispInfo);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(10), PreserveSig]
        void OnCommandResponseString([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, int dwCommandNumber, int blResult, [MarshalAs(UnmanagedType.BStr)] string bstrData);
        [PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(11)]
        void OnPlaySoundStatusChange([MarshalAs(UnmanagedType.Interface), In] Sp30Interface source, [MarshalAs(UnmanagedType.BStr)] string bstrFileName, int blResult, int dwDetail);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), PreserveSig, DispId(12)]
        void OnBtnCtrlResult([MarshalAs(UnmanagedType.BStr)] string bstrCtrlResult);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(13), PreserveSig]
        void OnBtnCtrlStatus([MarshalAs(UnmanagedType.BStr)] string bstrCtrlStatus);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), PreserveSig, DispId(14)]
        void OnOtherPartyListResponse([MarshalAs(UnmanagedType.BStr)] string bstrOtherPartyList);
        [PreserveSig, DispId(15), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnOtherPartyInfoResponse([MarshalAs(UnmanagedType.BStr)] string bstrOtherPartyInfo);
        /// <summary>
        /// 0x10 is 16, which continues the sequence after 15. Hex IDs run through 0x13 (19), and
        /// the last member returns to decimal with 20.
        /// </summary>
        [PreserveSig, DispId(0x10), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnUnreadShortMessageResult([MarshalAs(UnmanagedType.BStr)] string bstrResult);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), PreserveSig, DispId(0x11)]
        void OnStartComplete([MarshalAs(UnmanagedType.BStr)] string bstrResult);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), PreserveSig, DispId(0x12)]
        void OnRawLampInfo([MarshalAs(UnmanagedType.Interface), In] Sp30Interface pIsp30_Interface, [MarshalAs(UnmanagedType.BStr)] string bstrData);
        [DispId(0x13), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnRawLampStatusChange([MarshalAs(UnmanagedType.Interface), In] Sp30Interface pIsp30_Interface, [MarshalAs(UnmanagedType.BStr)] string bstrData);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), PreserveSig, DispId(20)]
        void OnReceivedShortMessage([MarshalAs(UnmanagedType.Interface), In] Sp30Interface pIsp30_Interface, [MarshalAs(UnmanagedType.BStr)] string bstrNumber, [MarshalAs(UnmanagedType.BStr)] string bstrData);
    }

    /// <summary>
    /// ComVisible(false) keeps the delegates out of COM type information, so they exist for managed
    /// subscribers only. The delegates are declared in alphabetical order, not DispId order, with
    /// one delegate for each interface method.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnBtnCtrlResultEventHandler([MarshalAs(UnmanagedType.BStr)] string bstrCtrlResult);

    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnBtnCtrlStatusEventHandler([MarshalAs(UnmanagedType.BStr)] string bstrCtrlStatus);

    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnCidNotifyEventHandler([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, [MarshalAs(UnmanagedType.BStr)] string bstrSenderNumber, int dwLineNumber);

    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnCommandResponseEventHandler([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, int dwCommandNumber, int blResult, int dwLineNumber);

    /// <summary>
    /// The parameter order must match OnCommandResponseString exactly, because the two int
    /// parameters would accept swapped arguments without a compile error.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnCommandResponseStringEventHandler([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, int dwCommandNumber, int blResult, [MarshalAs(UnmanagedType.BStr)] string bstrData);

    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnDispChangeEventHandler([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface source, [MarshalAs(UnmanagedType.BStr)] string bstrDispInfo);

    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnEndNotifyEventHandler([MarshalAs(UnmanagedType.Interface), In] Sp30Interface source, int dwResult);

    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnInitResponseEventHandler([MarshalAs(UnmanagedType.Interface), In] Sp30Interface source, int blResult);

    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnLampStatusChangeEventHandler([MarshalAs(UnmanagedType.Interface), In] Sp30Interface source, [MarshalAs(UnmanagedType.BStr)] string bstrLampState);

    /// <summary>
    /// Line state comes before line number here, the reverse of the order a reader might expect
    /// from OnCidNotify, where the line number comes last.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnLineStatusChangeEventHandler([MarshalAs(UnmanagedType.Interface), In] Sp30Interface source, int dwLineState, int dwLineNumber);

    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnOtherPartyInfoResponseEventHandler([MarshalAs(UnmanagedType.BStr)] string bstrOtherPartyInfo);

    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnOtherPartyListResponseEventHandler([MarshalAs(UnmanagedType.BStr)] string bstrOtherPartyList);

    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnPlaySoundStatusChangeEventHandler([MarshalAs(UnmanagedType.Interface), In] Sp30Interface source, [MarshalAs(UnmanagedType.BStr)] string bstrFileName, int blResult, int dwDetail);

    /// <summary>
    /// The two int status values keep the interface order: the Maj value first, then the Min value.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnPresenceStatusChangeEventHandler([MarshalAs(UnmanagedType.Interface), In] Sp30Interface source, [MarshalAs(UnmanagedType.BStr)] string bstrNumber, int dwMajStatus, int dwMinStatus);

    /// <summary>
    /// This delegate takes the same pIsp30_Interface parameter name as its interface method, DispId
    /// 0x12.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnRawLampInfoEventHandler([In, MarshalAs(UnmanagedType.Interface)] Sp30Interface pIsp30_Interface, [MarshalAs(UnmanagedType.BStr)] string bstrData);

    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnRawLampStatusChangeEventHandler([MarshalAs(UnmanagedType.Interface), In] Sp30Interface pIsp30_Interface, [MarshalAs(UnmanagedType.BStr)] string bstrData);

    /// <summary>
    /// The argument order is the source object, then the number string, then the data string,
    /// matching DispId 20.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnReceivedShortMessageEventHandler([MarshalAs(UnmanagedType.Interface), In] Sp30Interface pIsp30_Interface, [MarshalAs(UnmanagedType.BStr)] string bstrNumber, [MarshalAs(UnmanagedType.BStr)] string bstrData);

    /// <summary>
    /// Like the other string-only delegates, this one gets no source reference, matching DispId
    /// 0x11.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnStartCompleteEventHandler([MarshalAs(UnmanagedType.BStr)] string bstrResult);

    /// <summary>
    /// The single int parameter matches OnToneChange at DispId 3.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnToneChangeEventHandler([MarshalAs(UnmanagedType.Interface), In] Sp30Interface source, int dwToneKindNumber);

    /// <summary>
    /// This delegate matches OnUnreadShortMessageResult at DispId 0x10 and takes only the result
    /// string.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ISp30InterfaceEvents_OnUnreadShortMessageResultEventHandler([MarshalAs(UnmanagedType.BStr)] string bstrResult);
}
