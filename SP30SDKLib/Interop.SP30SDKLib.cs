/*
 * Declares the managed view of a COM component: the dual interface ISP350_R5_Interface, which
 * extends ISp30Interface, and three plain int-backed enums of fixed codes. A caller casts a COM
 * object to the interface. Each method call then crosses into the component, with every string
 * argument marshaled as a BSTR and each int passed by value or received through out. Warning 1591,
 * about missing XML comments on public members, is disabled here and restored after the namespace.
 */
#pragma warning disable 1591

namespace SP30SDKLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The Guid is the interface ID the runtime requests when a COM object is cast to this type,
    /// and FDual marks it callable both through its vtable and through IDispatch. With ComImport
    /// and no PreserveSig, each int return is the method's result value, and a failing HRESULT
    /// surfaces as an exception rather than as a return code. Vtable calls bind by declaration
    /// order, so reordering or inserting members shifts every later slot.
    /// </summary>
    [ComImport()]
    [Guid("AFEE3F25-99B1-4876-ADB0-9FFFC3615215")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface ISP350_R5_Interface : SP30SDKLib.ISp30Interface
    {
        
        /// <summary>
        /// Each DispId is the number used when the method is invoked late-bound through IDispatch;
        /// they run consecutively from 1 to 63 in declaration order.
        /// </summary>
        [DispId(1)]
        int Start();
        
        [DispId(2)]
        int End();
        
        [DispId(3)]
        int Initialize();
        
        /// <summary>
        /// The [In] BStr argument is converted to a BSTR for the call and flows one way, into the
        /// component.
        /// </summary>
        [DispId(4)]
        int DialCall([In()] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);
        
        [DispId(5)]
        int AnswerCall();
        
        [DispId(6)]
        int DropCall();
        
        [DispId(7)]
        int HoldCall();
        
        [DispId(8)]
        int RetrieveCall();
        
        [DispId(9)]
        int TransferCall([In()] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);
        
        [DispId(10)]
        int BlindTransfer([In()] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);
        
        [DispId(11)]
        int ChangeCall();
        
        [DispId(12)]
        int ConferenceCall();
        
        [DispId(13)]
        int ReDialCall();
        
        [DispId(14)]
        int SendDigits([In()] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);
        
        [DispId(15)]
        int PushVariableFunc([In()] [MarshalAs(UnmanagedType.BStr)] string bstrFuncType, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrFuncNum);
        
        [DispId(16)]
        int SendShortMessage([In()] [MarshalAs(UnmanagedType.BStr)] string bstrNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrMessage);
        
        [DispId(17)]
        int SetOwnPresenceStatus([In()] int dwMajStatus, [In()] int dwMinStatus);
        
        [DispId(18)]
        int QueryPresenceStatus([In()] [MarshalAs(UnmanagedType.BStr)] string bstrNumber);
        
        /// <summary>
        /// SpecialName with the get_ prefix marks this as the accessor of a property keyed by
        /// number. The two results arrive through pValMaj and pValMin, the same major/minor pair
        /// that SetOwnPresenceStatus takes as input.
        /// </summary>
        [DispId(19)]
        [SpecialName]
        int get_PresenceStatus([In()] [MarshalAs(UnmanagedType.BStr)] string bstrNumber, out int pValMaj, out int pValMin);

        [DispId(20)]
        int AddPresenceMember([In()] [MarshalAs(UnmanagedType.BStr)] string bstrNumber);
        
        [DispId(21)]
        int DelPresenceMember([In()] [MarshalAs(UnmanagedType.BStr)] string bstrNumber);
        
        [DispId(22)]
        int MakeShortMessage([In()] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);
        
        /// <summary>
        /// Both parameters are optional, so AcdLogOn() is valid. The compiler writes the declared
        /// defaults into each call site, so changing them here affects only callers compiled
        /// afterwards.
        /// </summary>
        [DispId(23)]
        int AcdLogOn([In()] [MarshalAs(UnmanagedType.BStr)] string bstrIdCode = "", [In()] int dwAcdKind = 0);
        
        [DispId(24)]
        int AcdLogOff();
        
        [DispId(25)]
        int AcdStrokeCount([In()] [MarshalAs(UnmanagedType.BStr)] string bstrCode);
        
        [DispId(26)]
        int AcdDndSet();
        
        /// <summary>
        /// The same call-site default rule applies: AcdBreakSet() passes 0 for dwBreakCode.
        /// </summary>
        [DispId(27)]
        int AcdBreakSet([In()] int dwBreakCode = 0);
        
        [DispId(28)]
        int AcdBreakReset();
        
        [DispId(29)]
        int AcdAssist();
        
        [DispId(30)]
        int AcdEmergencyRec();
        
        [DispId(31)]
        int AcdMonitorSet([In()] [MarshalAs(UnmanagedType.BStr)] string bstrMonitorNum);
        
        [DispId(32)]
        int AcdMonitorReset();
        
        [DispId(33)]
        int AcdIntMonitorSet();
        
        [DispId(34)]
        int AcdIntMonitorReset();
        
        [DispId(35)]
        int AcdNightModeSet();
        
        [DispId(36)]
        int AcdNightModeReset();
        
        [DispId(37)]
        int AcdNightTransSet([In()] [MarshalAs(UnmanagedType.BStr)] string bstrTransNum);
        
        [DispId(38)]
        int AcdLineStateReport();
        
        [DispId(39)]
        int AcdAutoAnswerSet();
        
        [DispId(40)]
        int AcdGetWaitInfo();
        
        [DispId(41)]
        int GetIpAddressReq([In()] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);
        
        [DispId(42)]
        int PlaySoundForWave([In()] [MarshalAs(UnmanagedType.BStr)] string bstrWaveFile, [In()] int dwInterval, [In()] int dwKind);
        
        [DispId(43)]
        int StopSoundForWave();
        
        /// <summary>
        /// All five arguments are strings bound by position, including the port, so a numeric port
        /// must be formatted as text. The order number, ipAddr, port, name, msg must be kept.
        /// </summary>
        [DispId(44)]
        int SendShortMessageForIp([In()] [MarshalAs(UnmanagedType.BStr)] string bstrNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrIpAddr, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrPort, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrName, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrMsg);
        
        /// <summary>
        /// Like get_PresenceStatus, this is a property accessor; the count comes back through
        /// pValCount.
        /// </summary>
        [DispId(45)]
        [SpecialName]
        int get_PresenceWatchCount(out int pValCount);
        
        [DispId(46)]
        int PushVariableFuncBtn([In()] int dwType, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrFuncBtnCode);
        
        [DispId(47)]
        int AutoDialCall([In()] int dwLine, [In()] int dwKind, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);
        
        [DispId(48)]
        int GetCallerInfo([In()] int dwLine);
        
        [DispId(49)]
        int GetLineStatus([In()] int dwLine);
        
        [DispId(50)]
        int GetDispInfo();
        
        [DispId(51)]
        int GetLampInfo();
        
        [DispId(52)]
        int GetFuncBtnInfo([In()] int dwKind);
        
        [DispId(53)]
        int SetRecvVolume([In()] [MarshalAs(UnmanagedType.BStr)] string bstrVolume);
        
        [DispId(54)]
        int SetSendVolume([In()] [MarshalAs(UnmanagedType.BStr)] string bstrVolume);
        
        [DispId(55)]
        [SpecialName]
        int get_PbxType(out int pVal);
        
        [DispId(56)]
        int SetBtnCtrl([In()] [MarshalAs(UnmanagedType.BStr)] string bstrCtrlInfo);
        
        [DispId(57)]
        int OtherPartyListInquiry();
        
        [DispId(58)]
        int OtherPartyInfoInquiry([In()] [MarshalAs(UnmanagedType.BStr)] string bstrNumber);
        
        [DispId(59)]
        int SetUnreadShortMessage([In()] int dwNumber);
        
        [DispId(60)]
        int StartConnectedNotify();
        
        [DispId(61)]
        int RawGetLampInfo();
        
        [DispId(62)]
        int SendShortMessageAddHistory([In()] [MarshalAs(UnmanagedType.BStr)] string bstrNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrMessage);
        
        /// <summary>
        /// Takes the same five strings in the same order as SendShortMessageForIp, just as
        /// SendShortMessageAddHistory mirrors SendShortMessage.
        /// </summary>
        [DispId(63)]
        int SendShortMessageForIpAddHistory([In()] [MarshalAs(UnmanagedType.BStr)] string bstrNumber, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrIpAddr, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrPort, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrName, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrMsg);
    }
    
    /// <summary>
    /// E_NO_SUPPORT at 0 is also the value of an uninitialized field of this type.
    /// </summary>
    public enum ETAPI_Type
    {
        
        E_NO_SUPPORT = 0,
        
        E_TAPI_MSG = 1,
        
        E_TAPI_STS = 2,
        
        E_TAPI_DSP = 3,
        
        E_TAPI_LMP = 4,
        
        E_TAPI_CID = 5,
        
        E_TAPI_TCP = 6,
        
        E_TAPI_CNT = 7,
        
        E_TAPI_PAW = 8,
        
        E_TAPI_OAI = 9,
        
        E_DISCONNECT = 10,
        
        E_TAPI_PST = 11,
        
        E_TAPI_EMSG = 12,
        
        E_TAPI_CNUM = 13,
        
        E_TAPI_SVCCTRL = 14,
        
        /// <summary>
        /// E_TAPI_MAX sits one past the last other member, so its value 15 equals the count of
        /// members 0 to 14. It can bound a loop or size an array indexed by this enum.
        /// </summary>
        E_TAPI_MAX = 15,
    }
    
    /// <summary>
    /// Values 0 to 6 are distinct codes, and default(EDDE_STATE) is E_DDE_DISCONNECTED.
    /// </summary>
    public enum EDDE_STATE
    {
        
        E_DDE_DISCONNECTED = 0,
        
        E_DDE_CONNECTED = 1,
        
        E_DDE_INITIALIZED = 2,
        
        E_DDE_INITERROR = 3,
        
        E_DDE_CONNECTING = 4,
        
        E_DDE_INITREQ = 5,
        
        E_DDE_INITEND = 6,
    }
    
    /// <summary>
    /// Numbers run from 1 to 20 with no member at 0, so default(EVENT_NUM) is an unnamed value, and
    /// Enum.IsDefined returns false for it.
    /// </summary>
    public enum EVENT_NUM
    {
        
        DISPID_LINESTATUSCHANGE = 1,
        
        DISPID_COMMANDRESPONCE = 2,
        
        DISPID_TONECHANGE = 3,
        
        DISPID_INITRESPONCE = 4,
        
        DISPID_CIDNOTIFY = 5,
        
        DISPID_ENDNOTIFY = 6,
        
        DISPID_PRESENCESTATUSCHANGE = 7,
        
        DISPID_LAMPSTATUSCHANGE = 8,
        
        DISPID_DISPCHANGE = 9,
        
        DISPID_COMMANDRESPONCESTRING = 10,
        
        DISPID_PLAYSOUNDSTATUSCHANGE = 11,
        
        DISPID_BTNCTRLRESULT = 12,
        
        DISPID_BTNCTRLSTATUS = 13,
        
        DISPID_OTHERPARTYLISTRESPONSE = 14,
        
        DISPID_OTHERPARTYINFORESPONSE = 15,
        
        DISPID_UNREADSHORTMESSAGERESULT = 16,
        
        DISPID_STARTCOMPLETE = 17,
        
        DISPID_RAWLAMPINFO = 18,
        
        DISPID_RAWLAMPSTATUSCHANGE = 19,
        
        DISPID_RECEIVEDSHORTMESSAGE = 20,
    }
}
#pragma warning restore 1591
