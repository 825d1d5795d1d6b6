/*
 * Bridges a COM object's outgoing event interface to .NET event handlers through the
 * connection-point protocol. The constructor keeps the source object as an
 * IConnectionPointContainer, and the first add accessor calls Init to look up the connection point
 * for one fixed interface identifier and to create the list of sink helpers. Each add accessor
 * registers a new _ISp30InterfaceEvents_SinkHelper with Advise, stores the returned cookie and the
 * handler in it, and appends it to the shared list. Each remove accessor finds the first helper
 * holding an equal handler for its event, drops it and calls Unadvise with its cookie. When the
 * last helper of any event is removed, the connection point is released and both fields are reset,
 * so a later add starts over from Init; all add and remove work runs under a lock on the provider
 * instance.
 */
namespace SP30SDKLib
{
    internal sealed partial class _ISp30InterfaceEvents_EventProvider : _ISp30InterfaceEvents_Event, System.IDisposable
    {
        
        /// <summary>
        /// Source object seen through the connection-point container interface, set once by the
        /// constructor; Init queries it each time the connection point has to be looked up again.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Every advised sink helper for all events together, in the order they were added. It is
        /// null before the first add and again after the last helper is removed, which is what the
        /// remove accessors test before scanning. Entries are stored as object and cast back to the
        /// helper type on each read.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Connection point that Advise and Unadvise go through. Null means not yet looked up or
        /// already released, and every add accessor takes that null as its cue to call Init; it is
        /// cleared together with the helper list.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Looks up the connection point for the event interface named by the fixed GUID and starts
        /// an empty helper list. It is only reached from add accessors, under the lock and while
        /// m_ConnectionPoint is null. FindConnectionPoint reports a failing HRESULT as an
        /// exception, so if the container does not offer this interface Init throws before either
        /// field changes, and the next add tries again.
        /// </summary>
        private void  Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pCP = null;
            System.Guid tmp = new System.Guid("{cff93ca4-8926-40e2-858b-ef070a94fe8e}");
            m_ConnectionPointContainer.FindConnectionPoint(ref tmp, out pCP);
            m_ConnectionPoint = pCP;
            // A new list is created only here, so helpers from an earlier connection point, all of
            // which were unadvised before it was released, never carry over.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Subscribes one handler to OnLineStatusChange by giving the source object its own sink
        /// helper. Each call advises a separate helper, even for the same delegate: adding handler
        /// h twice yields two helpers with two cookies in the list, and h then needs two remove
        /// calls to be fully detached.
        /// </summary>
        public void  add_OnLineStatusChange(_ISp30InterfaceEvents_OnLineStatusChangeEventHandler value)
        {
            // Serializes with every other add and remove on this instance, since they all share
            // m_ConnectionPoint and the helper list, and a remove can release the point an add is
            // about to use.
            lock (this)
            {
                // Lazy start: the connection point is looked up on the first subscription, and
                // again on the first subscription after the last remove released it.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                // Advise hands the helper to the source object and returns a cookie naming this
                // connection; if it throws, the method leaves before the helper reaches the list,
                // so nothing is left behind to remove.
                m_ConnectionPoint.Advise(helper, out cookie);
                // The cookie is the only key Unadvise accepts later, so it is kept on the helper
                // it belongs to.
                helper.m_dwCookie = cookie;
                // This is the only delegate field the provider sets on this helper, which is why
                // remove accessors for other events never match it.
                helper.m_OnLineStatusChangeDelegate = value;
                // Appended last, so the list keeps subscription order and the remove scan finds
                // the oldest equal handler first.
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Detaches one earlier subscription of an equal handler from OnLineStatusChange. Only the
        /// first matching helper is removed per call; a handler that was never added, or was
        /// already removed, leaves everything unchanged.
        /// </summary>
        public void  remove_OnLineStatusChange(_ISp30InterfaceEvents_OnLineStatusChangeEventHandler value)
        {
            lock (this)
            {
                // A null list means no helper is advised for this or any event, so there is
                // nothing to unadvise and the connection point is already null.
                if ((null != m_aEventSinkHelpers))
                {
                    // count is read once, before any removal; it counts helpers for all events and
                    // decides below whether this removal empties the list.
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        // Matches only helpers whose delegate for this event is set and equal to
                        // value. Delegate.Equals compares target and method, and for multicast
                        // delegates the whole invocation list, so a newly created delegate for the
                        // same method on the same instance still matches.
                        if ((((null != helper.m_OnLineStatusChangeDelegate) 
                                    && helper.m_OnLineStatusChangeDelegate.Equals(value)) 
                                    != false))
                        {
                            // The helper leaves the list before Unadvise runs, so if Unadvise
                            // throws, the helper is already out of the list while the connection
                            // point stays as it was.
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // With count 3, one removal leaves 2 and the loop stops here with the
                            // connection point still open for them; only when count was 1, so the
                            // list is now empty, does control fall through to the release.
                            if ((1 < count))
                            {
                                break;
                            }
                            // Last helper gone: the connection point is released and both fields
                            // are reset together, so the next add accessor sees null and calls
                            // Init for a new list and connection point.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        // The index advances only on a miss; a match always leaves the loop, so no
                        // removal shifts an element that is still to be visited.
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnCommandResponse in the same way: one new helper and one Advise per call,
        /// kept in the list shared by every event.
        /// </summary>
        public void  add_OnCommandResponse(_ISp30InterfaceEvents_OnCommandResponseEventHandler value)
        {
            lock (this)
            {
                // If an earlier Init threw, m_ConnectionPoint is still null here and the lookup is
                // simply attempted again.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnCommandResponseDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Because helpers for all events share one list, count can include other events' helpers:
        /// with one OnCommandResponse helper and one OnToneChange helper, count is 2, so removing
        /// the command handler keeps the connection point open for the tone handler.
        /// </summary>
        public void  remove_OnCommandResponse(_ISp30InterfaceEvents_OnCommandResponseEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        // A helper made for another event has no OnCommandResponse delegate stored
                        // by this provider and is skipped, even if its own delegate equals value.
                        if ((((null != helper.m_OnCommandResponseDelegate) 
                                    && helper.m_OnCommandResponseDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnToneChange; the delegate is stored only after Advise returns, so it
        /// reaches the helper once the source object already holds that helper.
        /// </summary>
        public void  add_OnToneChange(_ISp30InterfaceEvents_OnToneChangeEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnToneChangeDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnToneChange subscription. Adding handler h twice and removing it once
        /// leaves exactly one helper for h, still advised under its own cookie.
        /// </summary>
        public void  remove_OnToneChange(_ISp30InterfaceEvents_OnToneChangeEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnToneChangeDelegate) 
                                    && helper.m_OnToneChangeDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            // Unadvise takes the cookie saved when this particular helper was
                            // advised, so only that connection is cut and other helpers holding
                            // the same delegate keep theirs.
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnInitResponse; the first add for any event on a fresh provider pays for
        /// the Init lookup, later ones only for Advise.
        /// </summary>
        public void  add_OnInitResponse(_ISp30InterfaceEvents_OnInitResponseEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnInitResponseDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes the oldest helper whose OnInitResponse delegate equals value; on a provider that
        /// never had an add it returns at once because the list is still null.
        /// </summary>
        public void  remove_OnInitResponse(_ISp30InterfaceEvents_OnInitResponseEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnInitResponseDelegate) 
                                    && helper.m_OnInitResponseDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            // ReleaseComObject decrements the wrapper's reference count, and when
                            // that reaches zero the underlying COM reference is released without
                            // waiting for garbage collection.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnCidNotify. The whole sequence from the null check through Init, Advise
        /// and the append runs inside one lock, so a concurrent remove cannot release the
        /// connection point in between.
        /// </summary>
        public void  add_OnCidNotify(_ISp30InterfaceEvents_OnCidNotifyEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnCidNotifyDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnCidNotify subscription. Trace with a single helper: count is 1, the match
        /// at index 0 is removed, Unadvise runs, 1 &lt; 1 is false, so the connection point is
        /// released and both fields become null.
        /// </summary>
        public void  remove_OnCidNotify(_ISp30InterfaceEvents_OnCidNotifyEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnCidNotifyDelegate) 
                                    && helper.m_OnCidNotifyDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnEndNotify; after a full teardown by any remove accessor, this call
        /// rebuilds the connection point and an empty list before advising.
        /// </summary>
        public void  add_OnEndNotify(_ISp30InterfaceEvents_OnEndNotifyEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnEndNotifyDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnEndNotify subscription. The loop visits at most count helpers and stops at
        /// the first match, so its cost grows with the number of helpers for all events, not just
        /// this one.
        /// </summary>
        public void  remove_OnEndNotify(_ISp30InterfaceEvents_OnEndNotifyEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnEndNotifyDelegate) 
                                    && helper.m_OnEndNotifyDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            // Reached only when this helper was the sole entry, so no other helper
                            // still needs the connection point.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnPresenceStatusChange; each call costs one Advise round trip to the
        /// source object, plus one FindConnectionPoint when the point is not yet held.
        /// </summary>
        public void  add_OnPresenceStatusChange(_ISp30InterfaceEvents_OnPresenceStatusChangeEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnPresenceStatusChangeDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnPresenceStatusChange subscription; a later event callback for the removed
        /// handler stops once Unadvise has cut its cookie.
        /// </summary>
        public void  remove_OnPresenceStatusChange(_ISp30InterfaceEvents_OnPresenceStatusChangeEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnPresenceStatusChangeDelegate) 
                                    && helper.m_OnPresenceStatusChangeDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // Breaking here leaves both fields untouched, so later adds reuse the
                            // existing connection point without calling Init.
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnLampStatusChange; the helper is created inside the lock, so a failing
        /// Advise leaves it unreferenced and the list unchanged.
        /// </summary>
        public void  add_OnLampStatusChange(_ISp30InterfaceEvents_OnLampStatusChangeEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnLampStatusChangeDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnLampStatusChange subscription. Handlers for OnRawLampStatusChange sit in a
        /// different delegate field on their helpers and are never matched here.
        /// </summary>
        public void  remove_OnLampStatusChange(_ISp30InterfaceEvents_OnLampStatusChangeEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnLampStatusChangeDelegate) 
                                    && helper.m_OnLampStatusChangeDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnDispChange with its own sink helper and cookie.
        /// </summary>
        public void  add_OnDispChange(_ISp30InterfaceEvents_OnDispChangeEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnDispChangeDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnDispChange subscription. With helpers A, B, C where only B holds an equal
        /// handler, index moves from 0 to 1, B is removed, and A and C stay advised.
        /// </summary>
        public void  remove_OnDispChange(_ISp30InterfaceEvents_OnDispChangeEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnDispChangeDelegate) 
                                    && helper.m_OnDispChangeDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            // After this release m_ConnectionPoint is null, so no Unadvise or
                            // Advise can run on the released wrapper until Init has fetched a new
                            // one.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnCommandResponseString; it shares nothing with OnCommandResponse except
        /// the list and connection point, so each needs its own add.
        /// </summary>
        public void  add_OnCommandResponseString(_ISp30InterfaceEvents_OnCommandResponseStringEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnCommandResponseStringDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnCommandResponseString subscription; subscriptions made through
        /// add_OnCommandResponse are left alone even if the same object handles both.
        /// </summary>
        public void  remove_OnCommandResponseString(_ISp30InterfaceEvents_OnCommandResponseStringEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnCommandResponseStringDelegate) 
                                    && helper.m_OnCommandResponseStringDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            // The cookie is passed back unchanged from the value Advise returned
                            // for this helper.
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnPlaySoundStatusChange; the new helper is counted by every later remove
        /// accessor, whatever event it targets.
        /// </summary>
        public void  add_OnPlaySoundStatusChange(_ISp30InterfaceEvents_OnPlaySoundStatusChangeEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnPlaySoundStatusChangeDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnPlaySoundStatusChange subscription; as long as any other helper remains in
        /// the list, the connection point stays open.
        /// </summary>
        public void  remove_OnPlaySoundStatusChange(_ISp30InterfaceEvents_OnPlaySoundStatusChangeEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnPlaySoundStatusChangeDelegate) 
                                    && helper.m_OnPlaySoundStatusChangeDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            // Releases the connection point only after Unadvise has returned for
                            // the last helper.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnBtnCtrlResult with a new helper advised on the shared connection point.
        /// </summary>
        public void  add_OnBtnCtrlResult(_ISp30InterfaceEvents_OnBtnCtrlResultEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnBtnCtrlResultDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnBtnCtrlResult subscription. The list is modified while it is indexed,
        /// which is safe here only because the loop leaves immediately after RemoveAt.
        /// </summary>
        public void  remove_OnBtnCtrlResult(_ISp30InterfaceEvents_OnBtnCtrlResultEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnBtnCtrlResultDelegate) 
                                    && helper.m_OnBtnCtrlResultDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnBtnCtrlStatus; the cookie is stored before the delegate, both on the
        /// helper that was just advised.
        /// </summary>
        public void  add_OnBtnCtrlStatus(_ISp30InterfaceEvents_OnBtnCtrlStatusEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnBtnCtrlStatusDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnBtnCtrlStatus subscription, matching by delegate equality rather than by
        /// reference to a particular helper.
        /// </summary>
        public void  remove_OnBtnCtrlStatus(_ISp30InterfaceEvents_OnBtnCtrlStatusEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnBtnCtrlStatusDelegate) 
                                    && helper.m_OnBtnCtrlStatusDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            // The list is dropped rather than cleared, so a null list again means
                            // no subscriptions and the null checks in every remove accessor hold.
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnOtherPartyListResponse through a new sink helper.
        /// </summary>
        public void  add_OnOtherPartyListResponse(_ISp30InterfaceEvents_OnOtherPartyListResponseEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnOtherPartyListResponseDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnOtherPartyListResponse subscription. With two equal handlers added in
        /// order, the first call removes the earlier helper and the second call the later one.
        /// </summary>
        public void  remove_OnOtherPartyListResponse(_ISp30InterfaceEvents_OnOtherPartyListResponseEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnOtherPartyListResponseDelegate) 
                                    && helper.m_OnOtherPartyListResponseDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnOtherPartyInfoResponse; this event has its own delegate field on the
        /// helper, separate from OnOtherPartyListResponse.
        /// </summary>
        public void  add_OnOtherPartyInfoResponse(_ISp30InterfaceEvents_OnOtherPartyInfoResponseEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnOtherPartyInfoResponseDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnOtherPartyInfoResponse subscription; an empty scan leaves the helper list,
        /// its order and the connection point untouched.
        /// </summary>
        public void  remove_OnOtherPartyInfoResponse(_ISp30InterfaceEvents_OnOtherPartyInfoResponseEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnOtherPartyInfoResponseDelegate) 
                                    && helper.m_OnOtherPartyInfoResponseDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnUnreadShortMessageResult; the add follows the same Init, Advise, store,
        /// append order as every other accessor.
        /// </summary>
        public void  add_OnUnreadShortMessageResult(_ISp30InterfaceEvents_OnUnreadShortMessageResultEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnUnreadShortMessageResultDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnUnreadShortMessageResult subscription; it holds the same lock as all adds,
        /// so the count read at the start stays valid for the whole scan.
        /// </summary>
        public void  remove_OnUnreadShortMessageResult(_ISp30InterfaceEvents_OnUnreadShortMessageResultEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnUnreadShortMessageResultDelegate) 
                                    && helper.m_OnUnreadShortMessageResultDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnStartComplete with a new helper and cookie.
        /// </summary>
        public void  add_OnStartComplete(_ISp30InterfaceEvents_OnStartCompleteEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnStartCompleteDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnStartComplete subscription; like every remove accessor, it may be the one
        /// that releases the shared connection point for all events.
        /// </summary>
        public void  remove_OnStartComplete(_ISp30InterfaceEvents_OnStartCompleteEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnStartCompleteDelegate) 
                                    && helper.m_OnStartCompleteDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnRawLampInfo, advising a new helper on the connection point found by
        /// Init.
        /// </summary>
        public void  add_OnRawLampInfo(_ISp30InterfaceEvents_OnRawLampInfoEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnRawLampInfoDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnRawLampInfo subscription; the helper for OnLampStatusChange or
        /// OnRawLampStatusChange stores its delegate elsewhere and is skipped.
        /// </summary>
        public void  remove_OnRawLampInfo(_ISp30InterfaceEvents_OnRawLampInfoEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnRawLampInfoDelegate) 
                                    && helper.m_OnRawLampInfoDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnRawLampStatusChange; a second add of the same delegate results in a
        /// second callback path through a separate helper.
        /// </summary>
        public void  add_OnRawLampStatusChange(_ISp30InterfaceEvents_OnRawLampStatusChangeEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnRawLampStatusChangeDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnRawLampStatusChange subscription. Trace: count 2, the match at index 1 is
        /// removed and unadvised, 1 &lt; 2 holds, the loop breaks and the remaining helper stays
        /// advised.
        /// </summary>
        public void  remove_OnRawLampStatusChange(_ISp30InterfaceEvents_OnRawLampStatusChangeEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnRawLampStatusChangeDelegate) 
                                    && helper.m_OnRawLampStatusChangeDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribes to OnReceivedShortMessage with its own helper, cookie and list entry.
        /// </summary>
        public void  add_OnReceivedShortMessage(_ISp30InterfaceEvents_OnReceivedShortMessageEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _ISp30InterfaceEvents_SinkHelper helper = new _ISp30InterfaceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnReceivedShortMessageDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }
        
        /// <summary>
        /// Removes one OnReceivedShortMessage subscription, unadvising the matched helper and, when
        /// it was the only helper left, releasing the connection point.
        /// </summary>
        public void  remove_OnReceivedShortMessage(_ISp30InterfaceEvents_OnReceivedShortMessageEventHandler value)
        {
            lock (this)
            {
                if ((null != m_aEventSinkHelpers))
                {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    for (
                    ; (index < count); 
                    )
                    {
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if ((((null != helper.m_OnReceivedShortMessageDelegate) 
                                    && helper.m_OnReceivedShortMessageDelegate.Equals(value)) 
                                    != false))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((1 < count))
                            {
                                break;
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                        index = (index + 1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Keeps the source object for later lookups; no connection point is requested here, so
        /// nothing is advised until the first add. A null container passes the cast and fails only
        /// at the first add, when Init calls through it.
        /// </summary>
        public _ISp30InterfaceEvents_EventProvider(object container)
        {
            // The cast asks the object for IConnectionPointContainer and throws
            // InvalidCastException if it does not support that interface.
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Implements IDisposable by running Cleanup and then taking this object off the
        /// finalization queue.
        /// </summary>
        public void  Dispose()
        {
            Cleanup();
            // Runs only after Cleanup returns; if Cleanup throws, finalization is not suppressed.
            System.GC.SuppressFinalize(this);
        }
    }
}
