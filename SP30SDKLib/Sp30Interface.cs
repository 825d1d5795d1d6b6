namespace SP30SDKLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The coclass interface: its default interface ISp30Interface with the events, created as
    /// Sp30InterfaceClass.
    /// </summary>
    [ComImport]
    [Guid("ECB32F33-3417-46A2-828A-059CCB96BC82")]
    [CoClass(typeof(Sp30InterfaceClass))]
    public interface Sp30Interface : ISp30Interface, _ISp30InterfaceEvents_Event
    {
    }
}
