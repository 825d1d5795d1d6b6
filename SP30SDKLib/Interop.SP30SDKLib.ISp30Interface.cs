/*
 * Declares a COM interface, imported by GUID, and a set of presence status constants for managed
 * callers. Each interface method is an InternalCall stub with no managed body, so a call on the
 * COM object cast to this interface goes through runtime interop. Every string argument is passed
 * as an input BSTR. Without PreserveSig, a failing HRESULT surfaces as an exception, and the int
 * return is the COM return value. With no InterfaceType attribute the interface is treated as dual
 * and early-bound calls use declaration order, so reordering or inserting members shifts every
 * later slot.
 */
namespace SP30SDKLib {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// ISp30Interface Interface
    /// </summary>
    /// <remarks>
    /// GUID: ECB32F33-3417-46A2-828A-059CCB96BC82
    /// </remarks>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("ECB32F33-3417-46A2-828A-059CCB96BC82")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    public interface ISp30Interface {
        /// <summary>
        /// Start Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int Start();
        
        /// <summary>
        /// End Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int End();
        
        /// <summary>
        /// Initialize Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int Initialize();
        
        /// <summary>
        /// DialCall Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int DialCall([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrDialNumber);
        
        /// <summary>
        /// AnswerCall Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AnswerCall();
        
        /// <summary>
        /// DropCall Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int DropCall();
        
        /// <summary>
        /// HoldCall Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int HoldCall();
        
        /// <summary>
        /// RetrieveCall Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int RetrieveCall();
        
        /// <summary>
        /// TransferCall Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int TransferCall([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrDialNumber);
        
        /// <summary>
        /// BlindTransfer Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int BlindTransfer([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrDialNumber);
        
        /// <summary>
        /// ChangeCall Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int ChangeCall();
        
        /// <summary>
        /// ConferenceCall Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int ConferenceCall();
        
        /// <summary>
        /// ReDialCall Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int ReDialCall();
        
        /// <summary>
        /// SendDigits Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int SendDigits([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrDialNumber);
        
        /// <summary>
        /// PushVariableFunc Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int PushVariableFunc([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrFuncType, 
                             [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrFuncNum);
        
        /// <summary>
        /// SendShortMessage Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int SendShortMessage([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrNumber, 
                             [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrMessage);
        
        /// <summary>
        /// SetOwnPresenceStatus Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int SetOwnPresenceStatus([System.Runtime.InteropServices.InAttribute()] int dwMajStatus, [System.Runtime.InteropServices.InAttribute()] int dwMinStatus);
        
        /// <summary>
        /// QueryPresenceStatus Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int QueryPresenceStatus([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrNumber);
        
        /// <summary>
        /// AddPresenceMember Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AddPresenceMember([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrNumber);
        
        /// <summary>
        /// DelPresenceMember Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int DelPresenceMember([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrNumber);
        
        /// <summary>
        /// MakeShortMessage Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int MakeShortMessage([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrDialNumber);
        
        /// <summary>
        /// AcdLogOn Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdLogOn([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrIdCode = "", 
                     [System.Runtime.InteropServices.InAttribute()] int dwAcdKind = 0);
        
        /// <summary>
        /// AcdLogOff Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdLogOff();
        
        /// <summary>
        /// AcdStrokeCount Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdStrokeCount([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrCode);
        
        /// <summary>
        /// AcdDndSet Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdDndSet();
        
        /// <summary>
        /// AcdBreakSet Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdBreakSet([System.Runtime.InteropServices.InAttribute()] int dwBreakCode = 0);
        
        /// <summary>
        /// AcdBreakReset Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdBreakReset();
        
        /// <summary>
        /// AcdAssist Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdAssist();
        
        /// <summary>
        /// AcdEmergencyRec Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdEmergencyRec();
        
        /// <summary>
        /// AcdMonitorSet Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(31)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdMonitorSet([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrMonitorNum);
        
        /// <summary>
        /// AcdMonitorReset Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(32)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdMonitorReset();
        
        /// <summary>
        /// AcdIntMonitorSet Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(33)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdIntMonitorSet();
        
        /// <summary>
        /// AcdIntMonitorReset Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdIntMonitorReset();
        
        /// <summary>
        /// AcdNightModeSet Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(35)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdNightModeSet();
        
        /// <summary>
        /// AcdNightModeReset Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(36)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdNightModeReset();
        
        /// <summary>
        /// AcdNightTransSet Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(37)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdNightTransSet([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrTransNum);
        
        /// <summary>
        /// AcdLineStateReport Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(38)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdLineStateReport();
        
        /// <summary>
        /// AcdAutoAnswerSet Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(39)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdAutoAnswerSet();
        
        /// <summary>
        /// AcdGetWaitInfo Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(40)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AcdGetWaitInfo();
        
        /// <summary>
        /// GetIpAddressReq Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(41)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetIpAddressReq([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrDialNumber);
        
        /// <summary>
        /// PlaySoundForWave Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(42)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int PlaySoundForWave([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrWaveFile, 
                             [System.Runtime.InteropServices.InAttribute()] int dwInterval, [System.Runtime.InteropServices.InAttribute()] int dwKind);
        
        /// <summary>
        /// StopSoundForWave Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(43)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int StopSoundForWave();
        
        /// <summary>
        /// SendShortMessageForIp Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(44)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int SendShortMessageForIp([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrNumber, 
                                  [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrIpAddr, 
                                  [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrPort, 
                                  [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrName, 
                                  [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrMsg);
        
        /// <summary>
        /// PresenceWatchCount Property
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(45)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int get_PresenceWatchCount(out int pValCount);
        
        /// <summary>
        /// PushVariableFuncBtn Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(46)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int PushVariableFuncBtn([System.Runtime.InteropServices.InAttribute()] int dwType, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrFuncBtnCode);
        
        /// <summary>
        /// AutoDialCall Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(47)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AutoDialCall([System.Runtime.InteropServices.InAttribute()] int dwLine, [System.Runtime.InteropServices.InAttribute()] int dwKind, 
                         [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrDialNumber);
        
        /// <summary>
        /// GetCallerInfo Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(48)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetCallerInfo([System.Runtime.InteropServices.InAttribute()] int dwLine);
        
        /// <summary>
        /// GetLineStatus Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(49)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetLineStatus([System.Runtime.InteropServices.InAttribute()] int dwLine);
        
        /// <summary>
        /// GetDispInfo Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(50)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetDispInfo();
        
        /// <summary>
        /// GetLampInfo Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(51)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetLampInfo();
        
        /// <summary>
        /// GetFuncBtnInfo Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(52)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetFuncBtnInfo([System.Runtime.InteropServices.InAttribute()] int dwKind);
        
        /// <summary>
        /// SetRecvVolume Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(53)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int SetRecvVolume([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrVolume);
        
        /// <summary>
        /// SetSendVolume Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(54)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int SetSendVolume([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrVolume);
        
        /// <summary>
        /// PbxType Property
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(55)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int get_PbxType(out int pVal);
        
        /// <summary>
        /// SetBtnCtrl Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(56)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int SetBtnCtrl([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrCtrlInfo);
        
        /// <summary>
        /// OtherPartyListInquiry Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(57)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int OtherPartyListInquiry();
        
        /// <summary>
        /// OtherPartyInfoInquiry Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(58)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int OtherPartyInfoInquiry([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrNumber);
        
        /// <summary>
        /// SetUnreadShortMessage Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(59)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int SetUnreadShortMessage([System.Runtime.InteropServices.InAttribute()] int dwNumber);
        
        /// <summary>
        /// StartConnectedNotify Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(60)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int StartConnectedNotify();
        
        /// <summary>
        /// RawGetLampInfo Method
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int RawGetLampInfo();
    }
    
    /// <summary>
    /// The underlying type is int by default, and the values run from -1 to 18 with no gaps.
    /// Casting an int to this enum never checks the value, so a number such as 25 still converts
    /// and then matches no named case in a switch; Enum.IsDefined can test it first. No method of
    /// ISp30Interface is typed with this enum, and parameters like dwMajStatus are plain int, so a
    /// member handed to one needs an explicit (int) cast, and an int read back needs a cast the
    /// other way.
    /// </summary>
    public enum PRESENCE_STATE {
        
        /// <summary>
        /// This is the only negative member. At -1 it lies below the 0 to 17 band, so a check
        /// written as value &gt;= 0 &amp;&amp; value &lt; CTPS_MAX rejects it along with other
        /// out-of-range numbers. Enum.GetValues sorts by unsigned magnitude, so -1, read as
        /// 0xFFFFFFFF, comes last, after CTPS_MAX, rather than first.
        /// </summary>
        CTPS_UNKNOWN = -1,
        
        /// <summary>
        /// Being zero, this is what default(PRESENCE_STATE), a new array element or an unassigned
        /// field of this type reads as. An uninitialized value therefore looks like this member,
        /// not like CTPS_UNKNOWN.
        /// </summary>
        CTPS_NOCHANGE = 0,
        
        /// <summary>
        /// At 1 this is the first member above the zero default. Each later member rises by exactly
        /// one, up to CTPS_MYREASON at 17, so the order of declaration matches the order of value
        /// from here on.
        /// </summary>
        CTPS_ONLINE = 1,
        
        CTPS_ONPHONE = 2,
        
        CTPS_ABSENCE = 3,
        
        CTPS_OFFLINE = 4,
        
        CTPS_IDLE = 5,
        
        CTPS_BUSY = 6,
        
        CTPS_NOPLAN = 7,
        
        CTPS_MEETING = 8,
        
        CTPS_AWAY = 9,
        
        CTPS_BIZTRIP = 10,
        
        CTPS_VACATION = 11,
        
        CTPS_STEPOUT = 12,
        
        CTPS_SECRET = 13,
        
        CTPS_BREAK = 14,
        
        CTPS_MEAL = 15,
        
        CTPS_GOHOME = 16,
        
        /// <summary>
        /// At 17 this is the highest member before CTPS_MAX, which sits exactly one above it.
        /// Adding a member between the two, or after this one, means CTPS_MAX must move up too if
        /// it is to stay one past the last state.
        /// </summary>
        CTPS_MYREASON = 17,
        
        /// <summary>
        /// At 18 it is one past CTPS_MYREASON, so it equals the number of members from
        /// CTPS_NOCHANGE (0) through CTPS_MYREASON (17). For example, an array sized (int)CTPS_MAX
        /// has indexes 0 to 17, one per member in that range, and CTPS_UNKNOWN at -1 has no slot in
        /// it. It is itself a declared member, so Enum.GetValues and a switch over every member
        /// both include it alongside the states.
        /// </summary>
        CTPS_MAX = 18,
    }
}
