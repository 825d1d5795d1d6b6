/*
 * Connects COM connection-point events from a source object to .NET delegates. The event provider
 * wraps the source's IConnectionPointContainer. On the first subscription to any event, it looks
 * up one connection point for the events interface and keeps it, with a list of sink helpers,
 * until the last subscription of any kind is removed. Each add call advises a new sink helper
 * holding the one handler it was given. Each remove call unadvises the first helper holding an
 * equal handler. When the source raises an event, COM calls the matching method on every advised
 * helper, and each helper forwards the arguments only if its slot for that event is filled.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace HeadSetInterfaceLib
{
    /// <summary>
    /// Receives the COM callbacks: the connection point calls these interface methods on each
    /// advised instance. ClassInterfaceType.None makes COM see only the implemented events
    /// interface, not a generated class interface. FHidden hides the type from type-library
    /// browsers. The constructor is internal, and the provider makes one instance per subscription.
    /// In the shown code each instance has exactly one handler slot filled, plus the cookie of its
    /// own advise registration.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IGaldeviaHeadsetInterfaceEvents_SinkHelper : _IGaldeviaHeadsetInterfaceEvents
    {
        /// <summary>
        /// Starts with cookie 0 and every handler slot null. A callback that arrives before the
        /// provider fills a slot, or for an event whose slot stays empty, falls through the null
        /// checks and does nothing.
        /// </summary>
        internal _IGaldeviaHeadsetInterfaceEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_SessionCreatedEventDelegate = null;
            m_EstablishedEventDelegate = null;
            m_IncomingSessionEventDelegate = null;
            m_SessionEndedEventDelegate = null;
            m_HeldEventDelegate = null;
            m_UnheldEventDelegate = null;
            m_MuteStateEventDelegate = null;
            m_SessionUpdatedEventDelegate = null;
            m_SessionCreatedEventExDelegate = null;
            m_IncomingSessionEventExDelegate = null;
            m_SessionUpdatedEventExDelegate = null;
        }
        /// <summary>
        /// Public so the provider can set it after Advise and read it when matching a handler to
        /// remove.
        /// </summary>
        public _IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventEventHandler m_SessionCreatedEventDelegate;
        /// <summary>
        /// Forwards the argument unchanged. Every advised helper gets this call, so a helper
        /// created by add_HeldEvent also receives it but ignores it, because only its HeldEvent
        /// slot is set.
        /// </summary>
        public void SessionCreatedEvent(System.Int16 a)
        {
            if ((m_SessionCreatedEventDelegate != null))
            {
                m_SessionCreatedEventDelegate((System.Int16)a);

                return;
            }
        }
        /// <summary>
        /// Filled only by add_EstablishedEvent; compared with Equals in remove_EstablishedEvent to
        /// find the helper to unadvise.
        /// </summary>
        public _IGaldeviaHeadsetInterfaceEvents_EstablishedEventEventHandler m_EstablishedEventDelegate;
        /// <summary>
        /// A null slot makes the call a no-op, so the source gets a normal return even when no .NET
        /// code listens for this event on this helper.
        /// </summary>
        public void EstablishedEvent(System.Int16 a)
        {
            if ((m_EstablishedEventDelegate != null))
            {
                m_EstablishedEventDelegate((System.Int16)a);

                return;
            }
        }
        /// <summary>
        /// Slot for IncomingSessionEvent handlers; stays null on helpers advised for any other
        /// event.
        /// </summary>
        public _IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventEventHandler m_IncomingSessionEventDelegate;
        /// <summary>
        /// Passes the Int16 straight through; the cast does not change the value.
        /// </summary>
        public void IncomingSessionEvent(System.Int16 a)
        {
            if ((m_IncomingSessionEventDelegate != null))
            {
                m_IncomingSessionEventDelegate((System.Int16)a);

                return;
            }
        }
        /// <summary>
        /// Set by add_SessionEndedEvent after Advise has already returned the cookie.
        /// </summary>
        public _IGaldeviaHeadsetInterfaceEvents_SessionEndedEventEventHandler m_SessionEndedEventDelegate;
        /// <summary>
        /// Only the one SessionEndedEvent handler stored here runs; several subscribers each get
        /// their own helper, so each one is called once per event.
        /// </summary>
        public void SessionEndedEvent(System.Int16 a)
        {
            if ((m_SessionEndedEventDelegate != null))
            {
                m_SessionEndedEventDelegate((System.Int16)a);

                return;
            }
        }
        /// <summary>
        /// Handler slot read by HeldEvent and by the matching loop in remove_HeldEvent.
        /// </summary>
        public _IGaldeviaHeadsetInterfaceEvents_HeldEventEventHandler m_HeldEventDelegate;
        /// <summary>
        /// Invoked synchronously on the thread that delivers the COM call. It takes no lock, so it
        /// can run while an add or remove holds the provider's lock.
        /// </summary>
        public void HeldEvent(System.Int16 a)
        {
            if ((m_HeldEventDelegate != null))
            {
                m_HeldEventDelegate((System.Int16)a);

                return;
            }
        }
        /// <summary>
        /// Slot for UnheldEvent; a helper whose handler was removed is unadvised and dropped rather
        /// than having this slot cleared.
        /// </summary>
        public _IGaldeviaHeadsetInterfaceEvents_UnheldEventEventHandler m_UnheldEventDelegate;
        /// <summary>
        /// Same pass-through pattern: call the handler if set, otherwise return.
        /// </summary>
        public void UnheldEvent(System.Int16 a)
        {
            if ((m_UnheldEventDelegate != null))
            {
                m_UnheldEventDelegate((System.Int16)a);

                return;
            }
        }
        /// <summary>
        /// This handler type takes an unsigned 16-bit value, unlike the Int16 events around it.
        /// </summary>
        public _IGaldeviaHeadsetInterfaceEvents_MuteStateEventEventHandler m_MuteStateEventDelegate;
        /// <summary>
        /// The argument is a UInt16, so it covers 0 to 65535 with no negative values, and it
        /// reaches the handler unchanged.
        /// </summary>
        public void MuteStateEvent(System.UInt16 a)
        {
            if ((m_MuteStateEventDelegate != null))
            {
                m_MuteStateEventDelegate((System.UInt16)a);

                return;
            }
        }
        /// <summary>
        /// Slot for the single-argument update event; the two-argument form has its own slot below.
        /// </summary>
        public _IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventEventHandler m_SessionUpdatedEventDelegate;
        /// <summary>
        /// Forwards to the handler registered through add_SessionUpdatedEvent only.
        /// </summary>
        public void SessionUpdatedEvent(System.Int16 a)
        {
            if ((m_SessionUpdatedEventDelegate != null))
            {
                m_SessionUpdatedEventDelegate((System.Int16)a);

                return;
            }
        }
        /// <summary>
        /// Two-argument handler slot for the Ex form of session creation.
        /// </summary>
        public _IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventExEventHandler m_SessionCreatedEventExDelegate;
        /// <summary>
        /// Passes the Int16 and the Boolean in the same order they arrive from the source.
        /// </summary>
        public void SessionCreatedEventEx(System.Int16 a,
           System.Boolean b)
        {
            if ((m_SessionCreatedEventExDelegate != null))
            {
                m_SessionCreatedEventExDelegate((System.Int16)a, (System.Boolean)b);

                return;
            }
        }
        /// <summary>
        /// Two-argument slot for the Ex form of the incoming-session event.
        /// </summary>
        public _IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventExEventHandler m_IncomingSessionEventExDelegate;
        /// <summary>
        /// Ignored unless this helper was created by add_IncomingSessionEventEx.
        /// </summary>
        public void IncomingSessionEventEx(System.Int16 a,
           System.Boolean b)
        {
            if ((m_IncomingSessionEventExDelegate != null))
            {
                m_IncomingSessionEventExDelegate((System.Int16)a, (System.Boolean)b);

                return;
            }
        }
        /// <summary>
        /// Handler for the Ex update event, whose two arguments are both Int16.
        /// </summary>
        public _IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventExEventHandler m_SessionUpdatedEventExDelegate;
        /// <summary>
        /// Forwards both values unchanged and in order. A helper made for SessionUpdatedEvent does
        /// not receive these calls through its slot, since the two forms use separate fields.
        /// </summary>
        public void SessionUpdatedEventEx(System.Int16 a,
           System.Int16 b)
        {
            if ((m_SessionUpdatedEventExDelegate != null))
            {
                m_SessionUpdatedEventExDelegate((System.Int16)a, (System.Int16)b);

                return;
            }
        }
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise for this helper, and passed back to Unadvise
        /// when its handler is removed. Stays 0 until the provider stores it.
        /// </summary>
        public int m_dwCookie;
    }
    sealed partial class _IGaldeviaHeadsetInterfaceEvents_EventProvider : _IGaldeviaHeadsetInterfaceEvents_Event, IDisposable
    {
        /// <summary>
        /// Container from the source object, set once in the constructor. Init queries it again
        /// whenever the connection point has been released and a new subscription arrives.
        /// </summary>
        IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One sink helper per live subscription, across all events. It is null before the first
        /// add and again after the last remove. Its lifetime matches m_ConnectionPoint, so Init
        /// creates both and the final remove clears both.
        /// </summary>
        ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Connection point for the events interface. Each add method calls Init while this is
        /// null.
        /// </summary>
        IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Runs only under the lock of an add method. It asks the container for the connection
        /// point of the events interface, given as a 16-byte IID, then creates an empty helper
        /// list. The ComTypes FindConnectionPoint declaration returns no HRESULT, so a failed
        /// lookup throws. That leaves m_ConnectionPoint null and the list untouched, and the next
        /// add tries again.
        /// </summary>
        private void Init()
        {
            IConnectionPoint tmp = null;
            Guid tmp_guid = new Guid(new byte[] {
                    0x56, 0x84, 0x8, 0x7, 0xf9, 0x70, 0x3e,
                    0x44, 0xb9, 0x60, 0xe5, 0x1, 0x6f, 0x64, 0x4e, 0x7b});
            // Requires a non-null container. A null constructor argument casts to null and fails
            // here on the first add, not in the constructor.
            m_ConnectionPointContainer.FindConnectionPoint(ref tmp_guid, out tmp);
            m_ConnectionPoint = ((IConnectionPoint)(tmp));
            m_aEventSinkHelpers = new ArrayList();
        }
        /// <summary>
        /// Casting a COM object queries for IConnectionPointContainer, so a source without it fails
        /// here with InvalidCastException. No connection point is requested until the first add.
        /// </summary>
        public _IGaldeviaHeadsetInterfaceEvents_EventProvider(System.Object a)
        {
            m_ConnectionPointContainer = ((IConnectionPointContainer)(a));
        }
        /// <summary>
        /// Subscribes one handler. Init runs if needed, a fresh helper is advised, the returned
        /// cookie and the handler are stored on it, and the helper is appended to the shared list.
        /// Example: with no subscriptions, the first call runs Init and leaves the list with one
        /// helper. A second call for any event skips Init and grows the list to two.
        /// </summary>
        public void add_SessionCreatedEvent(_IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventEventHandler a)
        {
            // Locks on the provider object, so concurrent add and remove calls for any event
            // cannot interleave Init, Advise, Unadvise or list changes.
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = new _IGaldeviaHeadsetInterfaceEvents_SinkHelper();
                int tmp = 0;
                // Registers the helper before its handler slot is filled, so an event delivered in
                // between reaches a helper with no handler and is dropped. If Advise throws, the
                // helper is never added to the list.
                m_ConnectionPoint.Advise(tmp_sinkHelper, out tmp);
                tmp_sinkHelper.m_dwCookie = tmp;
                tmp_sinkHelper.m_SessionCreatedEventDelegate = a;
                // The list is the only record linking a handler to its cookie; remove methods
                // search it, not the connection point.
                m_aEventSinkHelpers.Add(tmp_sinkHelper);
            }
        }
        /// <summary>
        /// Unsubscribes one handler by scanning the shared list for the first helper whose
        /// SessionCreatedEvent slot equals it. Example: with helpers [h1, h2], removing h2's
        /// handler reads tmp1 = 2, matches at index 1, removes it and unadvises its cookie; the
        /// connection point stays. Removing h1's handler next reads tmp1 = 1, so after unadvising,
        /// the connection point is released and both fields go back to null.
        /// </summary>
        public void remove_SessionCreatedEvent(_IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventEventHandler a)
        {
            lock (this)
            {
                // Null when no handler was ever added or all have been removed; the call then does
                // nothing.
                if ((m_aEventSinkHelpers != null))
                {
                    int tmp = 0;
                    {
                        // The count is read before any removal. The loop breaks right after
                        // RemoveAt, so it never indexes past the shrunken list.
                        int tmp1 = m_aEventSinkHelpers.Count;
                        _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = default(_IGaldeviaHeadsetInterfaceEvents_SinkHelper);
                        for (; (tmp < tmp1); tmp = (tmp + 1))
                        {
                            tmp_sinkHelper = ((_IGaldeviaHeadsetInterfaceEvents_SinkHelper)(m_aEventSinkHelpers[tmp]));
                            // Delegate Equals compares target and method, so a new delegate built
                            // from the same instance method still matches. Only this event's slot
                            // is checked, so helpers made for other events are skipped.
                            if (((tmp_sinkHelper.m_SessionCreatedEventDelegate != null) && tmp_sinkHelper.m_SessionCreatedEventDelegate.Equals(a)))
                            {
                                // Removed from the list before Unadvise, so if Unadvise throws the
                                // helper is already gone from the list.
                                m_aEventSinkHelpers.RemoveAt(tmp);
                                m_ConnectionPoint.Unadvise(tmp_sinkHelper.m_dwCookie);
                                // tmp1 is the count before RemoveAt, so tmp1 <= 1 means the list
                                // is now empty. Releasing the connection point then makes the next
                                // add call Init again.
                                if ((tmp1 <= 1))
                                {
                                    // Drops this wrapper's reference to the connection point's COM
                                    // object; the next Init obtains a new one.
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                // Stops at the first match, so a handler added twice needs two
                                // remove calls to stop running.
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same steps as add_SessionCreatedEvent, but fills the EstablishedEvent slot. Adding the
        /// same handler twice advises two helpers, so it runs twice per event.
        /// </summary>
        public void add_EstablishedEvent(_IGaldeviaHeadsetInterfaceEvents_EstablishedEventEventHandler a)
        {
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = new _IGaldeviaHeadsetInterfaceEvents_SinkHelper();
                int tmp = 0;
                m_ConnectionPoint.Advise(tmp_sinkHelper, out tmp);
                tmp_sinkHelper.m_dwCookie = tmp;
                tmp_sinkHelper.m_EstablishedEventDelegate = a;
                m_aEventSinkHelpers.Add(tmp_sinkHelper);
            }
        }
        /// <summary>
        /// A handler that was never added, or a call made before any add, changes nothing: either
        /// the null check fails or the loop finds no match.
        /// </summary>
        public void remove_EstablishedEvent(_IGaldeviaHeadsetInterfaceEvents_EstablishedEventEventHandler a)
        {
            lock (this)
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int tmp = 0;
                    {
                        int tmp1 = m_aEventSinkHelpers.Count;
                        _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = default(_IGaldeviaHeadsetInterfaceEvents_SinkHelper);
                        for (; (tmp < tmp1); tmp = (tmp + 1))
                        {
                            tmp_sinkHelper = ((_IGaldeviaHeadsetInterfaceEvents_SinkHelper)(m_aEventSinkHelpers[tmp]));
                            // Helpers whose EstablishedEvent slot is null are skipped by the first
                            // test, so Equals is only called on a stored handler.
                            if (((tmp_sinkHelper.m_EstablishedEventDelegate != null) && tmp_sinkHelper.m_EstablishedEventDelegate.Equals(a)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp);
                                m_ConnectionPoint.Unadvise(tmp_sinkHelper.m_dwCookie);
                                // Helpers for every event share one list, so an EstablishedEvent
                                // removal keeps the connection point while any other subscription
                                // remains.
                                if ((tmp1 <= 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds an IncomingSessionEvent subscriber. If an earlier subscription already ran Init,
        /// the existing connection point is reused, and, for example, a list of two helpers grows
        /// to three.
        /// </summary>
        public void add_IncomingSessionEvent(_IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventEventHandler a)
        {
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = new _IGaldeviaHeadsetInterfaceEvents_SinkHelper();
                int tmp = 0;
                m_ConnectionPoint.Advise(tmp_sinkHelper, out tmp);
                tmp_sinkHelper.m_dwCookie = tmp;
                tmp_sinkHelper.m_IncomingSessionEventDelegate = a;
                m_aEventSinkHelpers.Add(tmp_sinkHelper);
            }
        }
        /// <summary>
        /// Mirrors the other remove methods for the IncomingSessionEvent slot; the matched helper's
        /// cookie is what ends its COM registration.
        /// </summary>
        public void remove_IncomingSessionEvent(_IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventEventHandler a)
        {
            lock (this)
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int tmp = 0;
                    {
                        int tmp1 = m_aEventSinkHelpers.Count;
                        _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = default(_IGaldeviaHeadsetInterfaceEvents_SinkHelper);
                        for (; (tmp < tmp1); tmp = (tmp + 1))
                        {
                            tmp_sinkHelper = ((_IGaldeviaHeadsetInterfaceEvents_SinkHelper)(m_aEventSinkHelpers[tmp]));
                            if (((tmp_sinkHelper.m_IncomingSessionEventDelegate != null) && tmp_sinkHelper.m_IncomingSessionEventDelegate.Equals(a)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp);
                                m_ConnectionPoint.Unadvise(tmp_sinkHelper.m_dwCookie);
                                if ((tmp1 <= 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Subscribes to SessionEndedEvent through its own new helper and cookie, independent of
        /// helpers for other events.
        /// </summary>
        public void add_SessionEndedEvent(_IGaldeviaHeadsetInterfaceEvents_SessionEndedEventEventHandler a)
        {
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = new _IGaldeviaHeadsetInterfaceEvents_SinkHelper();
                int tmp = 0;
                m_ConnectionPoint.Advise(tmp_sinkHelper, out tmp);
                tmp_sinkHelper.m_dwCookie = tmp;
                tmp_sinkHelper.m_SessionEndedEventDelegate = a;
                m_aEventSinkHelpers.Add(tmp_sinkHelper);
            }
        }
        /// <summary>
        /// Matching runs in list order, which is subscription order, so the earliest equal handler
        /// is the one removed.
        /// </summary>
        public void remove_SessionEndedEvent(_IGaldeviaHeadsetInterfaceEvents_SessionEndedEventEventHandler a)
        {
            lock (this)
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int tmp = 0;
                    {
                        int tmp1 = m_aEventSinkHelpers.Count;
                        _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = default(_IGaldeviaHeadsetInterfaceEvents_SinkHelper);
                        for (; (tmp < tmp1); tmp = (tmp + 1))
                        {
                            tmp_sinkHelper = ((_IGaldeviaHeadsetInterfaceEvents_SinkHelper)(m_aEventSinkHelpers[tmp]));
                            if (((tmp_sinkHelper.m_SessionEndedEventDelegate != null) && tmp_sinkHelper.m_SessionEndedEventDelegate.Equals(a)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp);
                                m_ConnectionPoint.Unadvise(tmp_sinkHelper.m_dwCookie);
                                if ((tmp1 <= 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Advises a helper whose only filled slot is HeldEvent, and appends it to the shared list.
        /// </summary>
        public void add_HeldEvent(_IGaldeviaHeadsetInterfaceEvents_HeldEventEventHandler a)
        {
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = new _IGaldeviaHeadsetInterfaceEvents_SinkHelper();
                int tmp = 0;
                m_ConnectionPoint.Advise(tmp_sinkHelper, out tmp);
                tmp_sinkHelper.m_dwCookie = tmp;
                tmp_sinkHelper.m_HeldEventDelegate = a;
                m_aEventSinkHelpers.Add(tmp_sinkHelper);
            }
        }
        /// <summary>
        /// After the last removal clears m_aEventSinkHelpers, further removes return at the null
        /// check without touching COM.
        /// </summary>
        public void remove_HeldEvent(_IGaldeviaHeadsetInterfaceEvents_HeldEventEventHandler a)
        {
            lock (this)
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int tmp = 0;
                    {
                        int tmp1 = m_aEventSinkHelpers.Count;
                        _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = default(_IGaldeviaHeadsetInterfaceEvents_SinkHelper);
                        for (; (tmp < tmp1); tmp = (tmp + 1))
                        {
                            tmp_sinkHelper = ((_IGaldeviaHeadsetInterfaceEvents_SinkHelper)(m_aEventSinkHelpers[tmp]));
                            if (((tmp_sinkHelper.m_HeldEventDelegate != null) && tmp_sinkHelper.m_HeldEventDelegate.Equals(a)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp);
                                m_ConnectionPoint.Unadvise(tmp_sinkHelper.m_dwCookie);
                                if ((tmp1 <= 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same subscribe sequence for UnheldEvent, done inside the provider lock.
        /// </summary>
        public void add_UnheldEvent(_IGaldeviaHeadsetInterfaceEvents_UnheldEventEventHandler a)
        {
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = new _IGaldeviaHeadsetInterfaceEvents_SinkHelper();
                int tmp = 0;
                m_ConnectionPoint.Advise(tmp_sinkHelper, out tmp);
                tmp_sinkHelper.m_dwCookie = tmp;
                tmp_sinkHelper.m_UnheldEventDelegate = a;
                m_aEventSinkHelpers.Add(tmp_sinkHelper);
            }
        }
        /// <summary>
        /// Removes at most one UnheldEvent helper. If another event's subscription is the only one
        /// left, tmp1 is 2 here and the connection point stays.
        /// </summary>
        public void remove_UnheldEvent(_IGaldeviaHeadsetInterfaceEvents_UnheldEventEventHandler a)
        {
            lock (this)
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int tmp = 0;
                    {
                        int tmp1 = m_aEventSinkHelpers.Count;
                        _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = default(_IGaldeviaHeadsetInterfaceEvents_SinkHelper);
                        for (; (tmp < tmp1); tmp = (tmp + 1))
                        {
                            tmp_sinkHelper = ((_IGaldeviaHeadsetInterfaceEvents_SinkHelper)(m_aEventSinkHelpers[tmp]));
                            if (((tmp_sinkHelper.m_UnheldEventDelegate != null) && tmp_sinkHelper.m_UnheldEventDelegate.Equals(a)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp);
                                m_ConnectionPoint.Unadvise(tmp_sinkHelper.m_dwCookie);
                                if ((tmp1 <= 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The stored handler receives the unsigned mute-state value forwarded by the helper.
        /// </summary>
        public void add_MuteStateEvent(_IGaldeviaHeadsetInterfaceEvents_MuteStateEventEventHandler a)
        {
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = new _IGaldeviaHeadsetInterfaceEvents_SinkHelper();
                int tmp = 0;
                m_ConnectionPoint.Advise(tmp_sinkHelper, out tmp);
                tmp_sinkHelper.m_dwCookie = tmp;
                tmp_sinkHelper.m_MuteStateEventDelegate = a;
                m_aEventSinkHelpers.Add(tmp_sinkHelper);
            }
        }
        /// <summary>
        /// Looks only at MuteStateEvent slots; an equal delegate stored under another event is not
        /// matched.
        /// </summary>
        public void remove_MuteStateEvent(_IGaldeviaHeadsetInterfaceEvents_MuteStateEventEventHandler a)
        {
            lock (this)
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int tmp = 0;
                    {
                        int tmp1 = m_aEventSinkHelpers.Count;
                        _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = default(_IGaldeviaHeadsetInterfaceEvents_SinkHelper);
                        for (; (tmp < tmp1); tmp = (tmp + 1))
                        {
                            tmp_sinkHelper = ((_IGaldeviaHeadsetInterfaceEvents_SinkHelper)(m_aEventSinkHelpers[tmp]));
                            if (((tmp_sinkHelper.m_MuteStateEventDelegate != null) && tmp_sinkHelper.m_MuteStateEventDelegate.Equals(a)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp);
                                m_ConnectionPoint.Unadvise(tmp_sinkHelper.m_dwCookie);
                                if ((tmp1 <= 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Subscribes to the one-argument update event. Handlers for the Ex form are added through
        /// add_SessionUpdatedEventEx and live in separate helpers.
        /// </summary>
        public void add_SessionUpdatedEvent(_IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventEventHandler a)
        {
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = new _IGaldeviaHeadsetInterfaceEvents_SinkHelper();
                int tmp = 0;
                m_ConnectionPoint.Advise(tmp_sinkHelper, out tmp);
                tmp_sinkHelper.m_dwCookie = tmp;
                tmp_sinkHelper.m_SessionUpdatedEventDelegate = a;
                m_aEventSinkHelpers.Add(tmp_sinkHelper);
            }
        }
        /// <summary>
        /// Checks only the one-argument update slot, so Ex update handlers are left registered.
        /// </summary>
        public void remove_SessionUpdatedEvent(_IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventEventHandler a)
        {
            lock (this)
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int tmp = 0;
                    {
                        int tmp1 = m_aEventSinkHelpers.Count;
                        _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = default(_IGaldeviaHeadsetInterfaceEvents_SinkHelper);
                        for (; (tmp < tmp1); tmp = (tmp + 1))
                        {
                            tmp_sinkHelper = ((_IGaldeviaHeadsetInterfaceEvents_SinkHelper)(m_aEventSinkHelpers[tmp]));
                            if (((tmp_sinkHelper.m_SessionUpdatedEventDelegate != null) && tmp_sinkHelper.m_SessionUpdatedEventDelegate.Equals(a)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp);
                                m_ConnectionPoint.Unadvise(tmp_sinkHelper.m_dwCookie);
                                if ((tmp1 <= 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Subscribes a two-argument handler for the Ex session-created event with its own cookie.
        /// </summary>
        public void add_SessionCreatedEventEx(_IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventExEventHandler a)
        {
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = new _IGaldeviaHeadsetInterfaceEvents_SinkHelper();
                int tmp = 0;
                m_ConnectionPoint.Advise(tmp_sinkHelper, out tmp);
                tmp_sinkHelper.m_dwCookie = tmp;
                tmp_sinkHelper.m_SessionCreatedEventExDelegate = a;
                m_aEventSinkHelpers.Add(tmp_sinkHelper);
            }
        }
        /// <summary>
        /// Unadvises the first helper whose Ex session-created slot equals the given handler,
        /// releasing the connection point if it was the last helper of any kind.
        /// </summary>
        public void remove_SessionCreatedEventEx(_IGaldeviaHeadsetInterfaceEvents_SessionCreatedEventExEventHandler a)
        {
            lock (this)
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int tmp = 0;
                    {
                        int tmp1 = m_aEventSinkHelpers.Count;
                        _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = default(_IGaldeviaHeadsetInterfaceEvents_SinkHelper);
                        for (; (tmp < tmp1); tmp = (tmp + 1))
                        {
                            tmp_sinkHelper = ((_IGaldeviaHeadsetInterfaceEvents_SinkHelper)(m_aEventSinkHelpers[tmp]));
                            if (((tmp_sinkHelper.m_SessionCreatedEventExDelegate != null) && tmp_sinkHelper.m_SessionCreatedEventExDelegate.Equals(a)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp);
                                m_ConnectionPoint.Unadvise(tmp_sinkHelper.m_dwCookie);
                                if ((tmp1 <= 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same add pattern for the Ex incoming-session event; each call costs one Advise on the
        /// source.
        /// </summary>
        public void add_IncomingSessionEventEx(_IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventExEventHandler a)
        {
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = new _IGaldeviaHeadsetInterfaceEvents_SinkHelper();
                int tmp = 0;
                m_ConnectionPoint.Advise(tmp_sinkHelper, out tmp);
                tmp_sinkHelper.m_dwCookie = tmp;
                tmp_sinkHelper.m_IncomingSessionEventExDelegate = a;
                m_aEventSinkHelpers.Add(tmp_sinkHelper);
            }
        }
        /// <summary>
        /// If Unadvise throws here, the helper is already out of the list and the lock is released
        /// as the exception leaves the method.
        /// </summary>
        public void remove_IncomingSessionEventEx(_IGaldeviaHeadsetInterfaceEvents_IncomingSessionEventExEventHandler a)
        {
            lock (this)
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int tmp = 0;
                    {
                        int tmp1 = m_aEventSinkHelpers.Count;
                        _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = default(_IGaldeviaHeadsetInterfaceEvents_SinkHelper);
                        for (; (tmp < tmp1); tmp = (tmp + 1))
                        {
                            tmp_sinkHelper = ((_IGaldeviaHeadsetInterfaceEvents_SinkHelper)(m_aEventSinkHelpers[tmp]));
                            if (((tmp_sinkHelper.m_IncomingSessionEventExDelegate != null) && tmp_sinkHelper.m_IncomingSessionEventExDelegate.Equals(a)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp);
                                m_ConnectionPoint.Unadvise(tmp_sinkHelper.m_dwCookie);
                                if ((tmp1 <= 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Subscribes to the Ex update event whose handler takes two Int16 values.
        /// </summary>
        public void add_SessionUpdatedEventEx(_IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventExEventHandler a)
        {
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = new _IGaldeviaHeadsetInterfaceEvents_SinkHelper();
                int tmp = 0;
                m_ConnectionPoint.Advise(tmp_sinkHelper, out tmp);
                tmp_sinkHelper.m_dwCookie = tmp;
                tmp_sinkHelper.m_SessionUpdatedEventExDelegate = a;
                m_aEventSinkHelpers.Add(tmp_sinkHelper);
            }
        }
        /// <summary>
        /// The final remove method follows the same rule: only the count before removal decides
        /// whether the connection point is released.
        /// </summary>
        public void remove_SessionUpdatedEventEx(_IGaldeviaHeadsetInterfaceEvents_SessionUpdatedEventExEventHandler a)
        {
            lock (this)
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int tmp = 0;
                    {
                        int tmp1 = m_aEventSinkHelpers.Count;
                        _IGaldeviaHeadsetInterfaceEvents_SinkHelper tmp_sinkHelper = default(_IGaldeviaHeadsetInterfaceEvents_SinkHelper);
                        for (; (tmp < tmp1); tmp = (tmp + 1))
                        {
                            tmp_sinkHelper = ((_IGaldeviaHeadsetInterfaceEvents_SinkHelper)(m_aEventSinkHelpers[tmp]));
                            if (((tmp_sinkHelper.m_SessionUpdatedEventExDelegate != null) && tmp_sinkHelper.m_SessionUpdatedEventExDelegate.Equals(a)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp);
                                m_ConnectionPoint.Unadvise(tmp_sinkHelper.m_dwCookie);
                                if ((tmp1 <= 1))
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the finalization logic directly, then GC.SuppressFinalize keeps the runtime from
        /// running it again when the provider is collected.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
