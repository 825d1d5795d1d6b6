namespace STMLCONTROLLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The .NET event of the outgoing interface _ICtlEvents; the event provider connects it to the
    /// control's connection point.
    /// </summary>
    [ComEventInterface(typeof(_ICtlEvents), typeof(_ICtlEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _ICtlEvents_Event
    {
        event _ICtlEvents_EventReadyEventHandler EventReady;
    }
}
