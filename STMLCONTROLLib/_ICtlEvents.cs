namespace STMLCONTROLLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The control's outgoing dispatch interface: the source calls EventReady through
    /// IDispatch::Invoke.
    /// </summary>
    [ComImport]
    [Guid("33D230DA-DEC7-4D15-BC7F-E7B1099E6FA4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _ICtlEvents
    {
        [DispId(1)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void EventReady();
    }
}
