/*
 * Each of the eleven events is implemented explicitly, so it is reachable through an
 * _IGaldeviaHeadsetInterfaceEvents_Event reference rather than through the class itself.
 * Subscribing and unsubscribing go straight to the add_ and remove_ methods. Finalize is an
 * ordinary public method here, so it runs when called, for example from Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace HeadSetInterfaceLib
{
    /// <summary>
    /// The other half of the event provider: the .NET events of _IGaldeviaHeadsetInterfaceEvents_Event,
    /// each handing its handler to the add_/remove_ method of the same name, and the cleanup that
    /// Dispose runs.
    /// </summary>
    sealed partial class _IGaldeviaHeadsetInterfaceEvents_EventProvider
    {
        /// <summary>
        /// Subscribing through the interface reaches add_SessionCreatedEvent, and unsubscribing
        /// reaches remove_SessionCreatedEvent; every event below follows this same pattern.
        /// </summary>
        event _IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventEventHandler _IGaldeviaHeadsetInterfaceEvents_Event.SessionCreatedEvent
        {
            add { add_SessionCreatedEvent(value); }
            remove { remove_SessionCreatedEvent(value); }
        }

        event _IGaldeviaHeadsetInterfaceEvents_EstablishedEventEventHandler _IGaldeviaHeadsetInterfaceEvents_Event.EstablishedEvent
        {
            add { add_EstablishedEvent(value); }
            remove { remove_EstablishedEvent(value); }
        }

        event _IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventEventHandler _IGaldeviaHeadsetInterfaceEvents_Event.IncomingSessionEvent
        {
            add { add_IncomingSessionEvent(value); }
            remove { remove_IncomingSessionEvent(value); }
        }

        event _IGaldeviaHeadsetInterfaceEvents_SessionEndedEventEventHandler _IGaldeviaHeadsetInterfaceEvents_Event.SessionEndedEvent
        {
            add { add_SessionEndedEvent(value); }
            remove { remove_SessionEndedEvent(value); }
        }

        event _IGaldeviaHeadsetInterfaceEvents_HeldEventEventHandler _IGaldeviaHeadsetInterfaceEvents_Event.HeldEvent
        {
            add { add_HeldEvent(value); }
            remove { remove_HeldEvent(value); }
        }

        event _IGaldeviaHeadsetInterfaceEvents_UnheldEventEventHandler _IGaldeviaHeadsetInterfaceEvents_Event.UnheldEvent
        {
            add { add_UnheldEvent(value); }
            remove { remove_UnheldEvent(value); }
        }

        event _IGaldeviaHeadsetInterfaceEvents_MuteStateEventEventHandler _IGaldeviaHeadsetInterfaceEvents_Event.MuteStateEvent
        {
            add { add_MuteStateEvent(value); }
            remove { remove_MuteStateEvent(value); }
        }

        /// <summary>
        /// SessionUpdatedEvent and SessionUpdatedEventEx are separate events with different handler
        /// delegate types.
        /// </summary>
        event _IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventEventHandler _IGaldeviaHeadsetInterfaceEvents_Event.SessionUpdatedEvent
        {
            add { add_SessionUpdatedEvent(value); }
            remove { remove_SessionUpdatedEvent(value); }
        }

        /// <summary>
        /// The Ex events have their own handler types, distinct from those of the plain
        /// SessionCreated and IncomingSession events.
        /// </summary>
        event _IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventExEventHandler _IGaldeviaHeadsetInterfaceEvents_Event.SessionCreatedEventEx
        {
            add { add_SessionCreatedEventEx(value); }
            remove { remove_SessionCreatedEventEx(value); }
        }

        event _IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventExEventHandler _IGaldeviaHeadsetInterfaceEvents_Event.IncomingSessionEventEx
        {
            add { add_IncomingSessionEventEx(value); }
            remove { remove_IncomingSessionEventEx(value); }
        }

        event _IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventExEventHandler _IGaldeviaHeadsetInterfaceEvents_Event.SessionUpdatedEventEx
        {
            add { add_SessionUpdatedEventEx(value); }
            remove { remove_SessionUpdatedEventEx(value); }
        }

        /// <summary>
        /// Unadvises every sink still registered and releases the connection point; failures are
        /// ignored, as the provider is going away.
        /// </summary>
        public void Finalize()
        {
            // Serializes teardown with any other code that locks this provider instance.
            lock (this)
            {
                try
                {
                    // The field is set to null at the end of a completed run, so a repeated call
                    // returns here without unadvising again.
                    if (m_ConnectionPoint == null)
                    {
                        return;
                    }
                    // Each sink is detached from the COM source by the cookie it was advised with.
                    // If one Unadvise throws, the catch skips the remaining sinks and both fields
                    // keep their values.
                    foreach (_IGaldeviaHeadsetInterfaceEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    // ReleaseComObject is called only when the connection point is a
                    // runtime-callable wrapper; it drops that wrapper's reference on the native
                    // object.
                    if (Marshal.IsComObject(m_ConnectionPoint))
                    {
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                    }
                    // Clearing both fields marks teardown as done, which the null check above
                    // relies on.
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
