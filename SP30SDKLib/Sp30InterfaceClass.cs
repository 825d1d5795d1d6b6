/*
 * Wraps a COM class so managed code can create it with new and call its operations directly on the
 * class. Constructing it asks COM for the class registered under the Guid attribute, and
 * construction throws COMException when no such class is registered. Every member is an extern
 * marked InternalCall, so no managed body runs: the runtime routes each call to the matching
 * method of the COM object, marshalling strings as BSTRs and ints by value. The public virtual
 * members serve calls made on a class reference, while the explicit ISP350_R5_Interface members
 * serve calls made through that interface, and both reach the same COM instance. Events raised by
 * the COM object reach managed handlers through _ISp30InterfaceEvents_Event, the interface the
 * ComSourceInterfaces attribute links to the COM event source.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SP30SDKLib
{
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("SP30SDKLib._ISp30InterfaceEvents\0\0")]
    [Guid("7B5A6CAF-E962-4884-9DD6-EFDE770D30C4")]
    public partial class Sp30InterfaceClass : ISp30Interface, Sp30Interface, _ISp30InterfaceEvents_Event, ISP350_R5_Interface
    {
        /// <summary>
        /// The runtime supplies this body and dispatches straight to the COM object. No managed
        /// code checks arguments or state first, so any required order among Start, Initialize and
        /// End is enforced, if at all, on the COM side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern int Start();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern int End();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern int Initialize();

        /// <summary>
        /// The marshaler allocates the string as a BSTR for the call and frees it afterward. A null
        /// string is passed as a null BSTR rather than an empty one, and nothing checks its length
        /// or characters before the COM object receives it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern int DialCall([In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern int AnswerCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern int DropCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern int HoldCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern int RetrieveCall();

        /// <summary>
        /// TransferCall and BlindTransfer take the same single BSTR and differ only in the DispId,
        /// and so in which COM method receives it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern int TransferCall([In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern int BlindTransfer([In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern int ChangeCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern int ConferenceCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern int ReDialCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern int SendDigits([In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        public virtual extern int PushVariableFunc([In] [MarshalAs(UnmanagedType.BStr)] string bstrFuncType, [In] [MarshalAs(UnmanagedType.BStr)] string bstrFuncNum);

        /// <summary>
        /// Arguments are passed in declaration order, number before message. Because both are plain
        /// strings, swapping them still compiles, so the caller must keep the order.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        public virtual extern int SendShortMessage([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber, [In] [MarshalAs(UnmanagedType.BStr)] string bstrMessage);

        /// <summary>
        /// Both values are sent as 32-bit integers with no range check in managed code. For
        /// example, SetOwnPresenceStatus(1, 0) hands exactly 1 and 0 to the COM method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        public virtual extern int SetOwnPresenceStatus([In] int dwMajStatus, [In] int dwMinStatus);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(18)]
        public virtual extern int QueryPresenceStatus([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        public virtual extern int AddPresenceMember([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(21)]
        public virtual extern int DelPresenceMember([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(22)]
        public virtual extern int MakeShortMessage([In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        /// <summary>
        /// The compiler copies these defaults into each call site. So AcdLogOn() on a
        /// Sp30InterfaceClass reference sends a zero-length BSTR and 0. This works only when the
        /// call is compiled against this class declaration, because the explicit interface member
        /// below declares no defaults.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(23)]
        public virtual extern int AcdLogOn([In] [MarshalAs(UnmanagedType.BStr)] string bstrIdCode = "", [In] int dwAcdKind = 0);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(24)]
        public virtual extern int AcdLogOff();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(25)]
        public virtual extern int AcdStrokeCount([In] [MarshalAs(UnmanagedType.BStr)] string bstrCode);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(26)]
        public virtual extern int AcdDndSet();

        /// <summary>
        /// AcdBreakSet() compiles to AcdBreakSet(0) only when called through the class type. Code
        /// holding an ISP350_R5_Interface reference gets whatever defaults that interface's own
        /// declaration provides.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(27)]
        public virtual extern int AcdBreakSet([In] int dwBreakCode = 0);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(28)]
        public virtual extern int AcdBreakReset();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(29)]
        public virtual extern int AcdAssist();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(30)]
        public virtual extern int AcdEmergencyRec();

        /// <summary>
        /// AcdMonitorSet takes a number string, while AcdMonitorReset and the internal-monitor pair
        /// take nothing. Managed code does not link these calls, so nothing here stops a reset from
        /// being sent without an earlier set.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(31)]
        public virtual extern int AcdMonitorSet([In] [MarshalAs(UnmanagedType.BStr)] string bstrMonitorNum);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(32)]
        public virtual extern int AcdMonitorReset();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(33)]
        public virtual extern int AcdIntMonitorSet();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(34)]
        public virtual extern int AcdIntMonitorReset();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(35)]
        public virtual extern int AcdNightModeSet();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(36)]
        public virtual extern int AcdNightModeReset();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(37)]
        public virtual extern int AcdNightTransSet([In] [MarshalAs(UnmanagedType.BStr)] string bstrTransNum);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(38)]
        public virtual extern int AcdLineStateReport();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(39)]
        public virtual extern int AcdAutoAnswerSet();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(40)]
        public virtual extern int AcdGetWaitInfo();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(41)]
        public virtual extern int GetIpAddressReq([In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        /// <summary>
        /// bstrWaveFile goes over as a BSTR, and dwInterval and dwKind go as plain integers.
        /// Nothing on the managed side checks the path or the integers before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(42)]
        public virtual extern int PlaySoundForWave([In] [MarshalAs(UnmanagedType.BStr)] string bstrWaveFile, [In] int dwInterval, [In] int dwKind);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(43)]
        public virtual extern int StopSoundForWave();

        /// <summary>
        /// The five strings travel in the order number, IP address, port, name, message. The port
        /// is a string, not an int, so the caller must format a numeric port itself; for example,
        /// port 8000 is passed as "8000".
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(44)]
        public virtual extern int SendShortMessageForIp([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber, [In] [MarshalAs(UnmanagedType.BStr)] string bstrIpAddr, [In] [MarshalAs(UnmanagedType.BStr)] string bstrPort, [In] [MarshalAs(UnmanagedType.BStr)] string bstrName, [In] [MarshalAs(UnmanagedType.BStr)] string bstrMsg);

        /// <summary>
        /// SpecialName marks this as a property-style accessor in metadata. The count arrives
        /// through pValCount, not through the int return, so the caller must read the out argument
        /// after the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(45)]
        public virtual extern int get_PresenceWatchCount(out int pValCount);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(46)]
        public virtual extern int PushVariableFuncBtn([In] int dwType, [In] [MarshalAs(UnmanagedType.BStr)] string bstrFuncBtnCode);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(47)]
        public virtual extern int AutoDialCall([In] int dwLine, [In] int dwKind, [In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        /// <summary>
        /// GetCallerInfo, like GetLineStatus below, takes only a line number and has no out
        /// parameter. The int result is therefore the only thing this call returns directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(48)]
        public virtual extern int GetCallerInfo([In] int dwLine);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(49)]
        public virtual extern int GetLineStatus([In] int dwLine);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(50)]
        public virtual extern int GetDispInfo();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(51)]
        public virtual extern int GetLampInfo();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(52)]
        public virtual extern int GetFuncBtnInfo([In] int dwKind);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(53)]
        public virtual extern int SetRecvVolume([In] [MarshalAs(UnmanagedType.BStr)] string bstrVolume);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(54)]
        public virtual extern int SetSendVolume([In] [MarshalAs(UnmanagedType.BStr)] string bstrVolume);

        /// <summary>
        /// This follows the same pattern as get_PresenceWatchCount: the value is written to pVal
        /// and the int return is separate from it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(55)]
        public virtual extern int get_PbxType(out int pVal);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(56)]
        public virtual extern int SetBtnCtrl([In] [MarshalAs(UnmanagedType.BStr)] string bstrCtrlInfo);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(57)]
        public virtual extern int OtherPartyListInquiry();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(58)]
        public virtual extern int OtherPartyInfoInquiry([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber);

        /// <summary>
        /// dwNumber is forwarded as a plain integer. Managed code does not reject zero or negative
        /// values.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(59)]
        public virtual extern int SetUnreadShortMessage([In] int dwNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(60)]
        public virtual extern int StartConnectedNotify();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61)]
        public virtual extern int RawGetLampInfo();

        /// <summary>
        /// From here the members implement ISP350_R5_Interface explicitly, one for each like-named
        /// public method above. A call made on a reference typed as ISP350_R5_Interface lands here
        /// instead of on the public virtual member. The runtime dispatches it through that
        /// interface to the same COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.Start();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.End();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.Initialize();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.DialCall([In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AnswerCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.DropCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.HoldCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.RetrieveCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.TransferCall([In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.BlindTransfer([In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.ChangeCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.ConferenceCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.ReDialCall();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.SendDigits([In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.PushVariableFunc([In] [MarshalAs(UnmanagedType.BStr)] string bstrFuncType, [In] [MarshalAs(UnmanagedType.BStr)] string bstrFuncNum);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.SendShortMessage([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber, [In] [MarshalAs(UnmanagedType.BStr)] string bstrMessage);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.SetOwnPresenceStatus([In] int dwMajStatus, [In] int dwMinStatus);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.QueryPresenceStatus([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AddPresenceMember([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.DelPresenceMember([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.MakeShortMessage([In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        /// <summary>
        /// Unlike the public AcdLogOn, this member has no default values. C# would ignore defaults
        /// written on an explicit implementation anyway, because calls through the interface take
        /// their defaults from the interface declaration.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdLogOn([In] [MarshalAs(UnmanagedType.BStr)] string bstrIdCode, [In] int dwAcdKind);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdLogOff();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdStrokeCount([In] [MarshalAs(UnmanagedType.BStr)] string bstrCode);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdDndSet();

        /// <summary>
        /// The same rule applies here: callers through the interface cannot rely on the class's
        /// default of 0 for dwBreakCode.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdBreakSet([In] int dwBreakCode);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdBreakReset();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdAssist();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdEmergencyRec();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdMonitorSet([In] [MarshalAs(UnmanagedType.BStr)] string bstrMonitorNum);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdMonitorReset();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdIntMonitorSet();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdIntMonitorReset();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdNightModeSet();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdNightModeReset();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdNightTransSet([In] [MarshalAs(UnmanagedType.BStr)] string bstrTransNum);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdLineStateReport();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdAutoAnswerSet();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AcdGetWaitInfo();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.GetIpAddressReq([In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.PlaySoundForWave([In] [MarshalAs(UnmanagedType.BStr)] string bstrWaveFile, [In] int dwInterval, [In] int dwKind);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.StopSoundForWave();

        /// <summary>
        /// The five strings keep the same order as in the public SendShortMessageForIp, so code can
        /// switch between the class and interface views without reordering arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.SendShortMessageForIp([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber, [In] [MarshalAs(UnmanagedType.BStr)] string bstrIpAddr, [In] [MarshalAs(UnmanagedType.BStr)] string bstrPort, [In] [MarshalAs(UnmanagedType.BStr)] string bstrName, [In] [MarshalAs(UnmanagedType.BStr)] string bstrMsg);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.PushVariableFuncBtn([In] int dwType, [In] [MarshalAs(UnmanagedType.BStr)] string bstrFuncBtnCode);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.AutoDialCall([In] int dwLine, [In] int dwKind, [In] [MarshalAs(UnmanagedType.BStr)] string bstrDialNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.GetCallerInfo([In] int dwLine);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.GetLineStatus([In] int dwLine);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.GetDispInfo();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.GetLampInfo();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.GetFuncBtnInfo([In] int dwKind);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.SetRecvVolume([In] [MarshalAs(UnmanagedType.BStr)] string bstrVolume);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.SetSendVolume([In] [MarshalAs(UnmanagedType.BStr)] string bstrVolume);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.SetBtnCtrl([In] [MarshalAs(UnmanagedType.BStr)] string bstrCtrlInfo);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.OtherPartyListInquiry();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.OtherPartyInfoInquiry([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.SetUnreadShortMessage([In] int dwNumber);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.StartConnectedNotify();

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int ISP350_R5_Interface.RawGetLampInfo();

        /// <summary>
        /// Unlike the numbered members above, this has no DispId attribute. As a public virtual
        /// member it is called directly on a class reference and takes the same number-then-message
        /// order as SendShortMessage.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int SendShortMessageAddHistory([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber, [In] [MarshalAs(UnmanagedType.BStr)] string bstrMessage);

        /// <summary>
        /// This takes the same five strings in the same order as SendShortMessageForIp. Because
        /// every parameter is a string, an argument list shifted by one position still compiles, so
        /// the caller must keep the order.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int SendShortMessageForIpAddHistory([In] [MarshalAs(UnmanagedType.BStr)] string bstrNumber, [In] [MarshalAs(UnmanagedType.BStr)] string bstrIpAddr, [In] [MarshalAs(UnmanagedType.BStr)] string bstrPort, [In] [MarshalAs(UnmanagedType.BStr)] string bstrName, [In] [MarshalAs(UnmanagedType.BStr)] string bstrMsg);
    }
}
