// Stand-in for the event declarations of the Galdevia one-X softphone's type library (the part of
// Interop.HeadSetInterfaceLib that tlbimp makes from it): the outgoing event interface, its .NET
// event form and the eleven event delegates. 006 (the sink helper and event provider) builds
// against these names. The interface GUID is the one 006's event provider asks the connection
// point container for.
using System;
using System.Runtime.InteropServices;

namespace HeadSetInterfaceLib
{
    /// <summary>
    /// Unlike the interfaces that tlbimp imports, this one carries no ComImport attribute, so the
    /// runtime sees it as an ordinary managed interface that has a GUID.
    /// </summary>
    [Guid("07088456-70f9-443e-b960-e5016f644e7b")]
    public interface _IGaldeviaHeadsetInterfaceEvents
    {
        void SessionCreatedEvent(short nConnectionId);
        void EstablishedEvent(short nConnectionId);
        void IncomingSessionEvent(short nConnectionId);
        void SessionEndedEvent(short nConnectionId);
        void HeldEvent(short nConnectionId);
        void UnheldEvent(short nConnectionId);
        void MuteStateEvent(ushort nMute);
        void SessionUpdatedEvent(short nConnectionId);
        void SessionCreatedEventEx(short nConnectionId, bool b);
        void IncomingSessionEventEx(short nConnectionId, bool b);
        void SessionUpdatedEventEx(short nConnectionId, short nCallState);
    }

    /// <summary>
    /// tlbimp gives this interface a ComEventInterface attribute that names the source interface
    /// and its event provider; this stub has no such attribute.
    /// </summary>
    public interface _IGaldeviaHeadsetInterfaceEvents_Event
    {
        event _IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventEventHandler SessionCreatedEvent;
        event _IGaldeviaHeadsetInterfaceEvents_EstablishedEventEventHandler EstablishedEvent;
        event _IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventEventHandler IncomingSessionEvent;
        event _IGaldeviaHeadsetInterfaceEvents_SessionEndedEventEventHandler SessionEndedEvent;
        event _IGaldeviaHeadsetInterfaceEvents_HeldEventEventHandler HeldEvent;
        event _IGaldeviaHeadsetInterfaceEvents_UnheldEventEventHandler UnheldEvent;
        event _IGaldeviaHeadsetInterfaceEvents_MuteStateEventEventHandler MuteStateEvent;
        event _IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventEventHandler SessionUpdatedEvent;
        event _IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventExEventHandler SessionCreatedEventEx;
        event _IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventExEventHandler IncomingSessionEventEx;
        event _IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventExEventHandler SessionUpdatedEventEx;
    }

    public delegate void _IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventEventHandler(short nConnectionId);
    public delegate void _IGaldeviaHeadsetInterfaceEvents_EstablishedEventEventHandler(short nConnectionId);
    public delegate void _IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventEventHandler(short nConnectionId);
    public delegate void _IGaldeviaHeadsetInterfaceEvents_SessionEndedEventEventHandler(short nConnectionId);
    public delegate void _IGaldeviaHeadsetInterfaceEvents_HeldEventEventHandler(short nConnectionId);
    public delegate void _IGaldeviaHeadsetInterfaceEvents_UnheldEventEventHandler(short nConnectionId);
    public delegate void _IGaldeviaHeadsetInterfaceEvents_MuteStateEventEventHandler(ushort nMute);
    public delegate void _IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventEventHandler(short nConnectionId);
    public delegate void _IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventExEventHandler(short nConnectionId, bool b);
    public delegate void _IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventExEventHandler(short nConnectionId, bool b);
    public delegate void _IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventExEventHandler(short nConnectionId, short nCallState);
}
