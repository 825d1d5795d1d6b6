/*
 * Handler type for the control's argument-less EventReady event.
 */
namespace STMLCONTROLLib
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _ICtlEvents_EventReadyEventHandler();
}
