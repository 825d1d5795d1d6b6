/*
 * Connects a COM object's outgoing event interface to a .NET event, and defines the integer-valued
 * enums the control uses for events, logging, flags and wave play and record results. The provider
 * wraps the COM object as a connection point container and looks up the event connection point
 * only when the first handler subscribes. It creates one sink helper per subscribed delegate,
 * advises it on the connection point and keeps the returned cookie so removal can unadvise exactly
 * that sink. When the COM side calls EventReady on a sink, the sink invokes its stored delegate.
 */
namespace STMLCONTROLLib
{

    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)] [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)] public sealed class _ICtlEvents_SinkHelper : STMLCONTROLLib._ICtlEvents
    {
        /// <summary>
        /// Handler to run when the COM side calls EventReady; it stays null until the provider
        /// assigns it after Advise succeeds.
        /// </summary>
        public STMLCONTROLLib._ICtlEvents_EventReadyEventHandler m_EventReadyDelegate;
        /// <summary>
        /// Cookie returned by Advise; the remove accessor passes it to Unadvise to detach this one
        /// sink.
        /// </summary>
        public int m_dwCookie;
        public void EventReady()
        {
            // Copying to a local first means the delegate that is invoked is the same one that
            // passed the null check, even if the field changes in between.
            STMLCONTROLLib._ICtlEvents_EventReadyEventHandler tempDelegate = m_EventReadyDelegate;
            if (tempDelegate != null)
            {
                tempDelegate();
            }
        }
        internal _ICtlEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_EventReadyDelegate = null;
        }
    }
    internal sealed partial class _ICtlEvents_EventProvider : STMLCONTROLLib._ICtlEvents_Event, System.IDisposable
    {
        /// <summary>
        /// Set once by the constructor; the cast throws InvalidCastException if the wrapped object
        /// does not implement IConnectionPointContainer.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one sink helper per subscription; it is null before the first add and again after
        /// the last handler is removed.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// A null value means "not initialized", which makes the add accessor call Init.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Finds the connection point for the event interface named by the GUID and starts an empty
        /// sink list.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = default(System.Runtime.InteropServices.ComTypes.IConnectionPoint);
            System.Guid tempGUID = new System.Guid(new byte[] { 218, 48, 210, 51, 199, 222, 21, 77, 188, 127, 231, 177, 9, 158, 111, 164 });
            m_ConnectionPointContainer.FindConnectionPoint(ref tempGUID, out tempConnectionPoint);
            m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)tempConnectionPoint;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        public event STMLCONTROLLib._ICtlEvents_EventReadyEventHandler EventReady
        {
            add
            {
                lock (this)
                {
                    // Because remove clears the connection point after the last handler, this
                    // check also re-runs the lookup when handlers are added again.
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    STMLCONTROLLib._ICtlEvents_SinkHelper tempSinkHelper = new STMLCONTROLLib._ICtlEvents_SinkHelper();
                    int tempCookie = 0;
                    // The delegate is stored and the sink is listed only after Advise returns, so
                    // if Advise throws, nothing is recorded.
                    m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                    tempSinkHelper.m_dwCookie = tempCookie;
                    tempSinkHelper.m_EventReadyDelegate = value;
                    m_aEventSinkHelpers.Add(tempSinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    // Removing a handler when nothing was ever added does nothing.
                    if (m_aEventSinkHelpers != null)
                    {
                        // Count is read before RemoveAt, so Count == 1 below means the list has
                        // just become empty. The loop breaks on the first match, so a delegate
                        // added twice needs two removals.
                        int Count = m_aEventSinkHelpers.Count;
                        for (int index = 0; index < Count; index++)
                        {
                            STMLCONTROLLib._ICtlEvents_SinkHelper tempSinkHelper = ((STMLCONTROLLib._ICtlEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((tempSinkHelper.m_EventReadyDelegate != null) && tempSinkHelper.m_EventReadyDelegate.Equals(value))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                // Once the last sink is gone, this releases the connection point
                                // and clears both fields so the next add starts again from Init.
                                if (Count == 1)
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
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
        public _ICtlEvents_EventProvider(object pObject)
        {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)pObject;
        }
        public void Dispose()
        {
            Finalize();
            System.GC.SuppressFinalize(this);
        }
    }

    public enum ControlEvent
    {
        cevNone = 0,
        cevLineState = 1,
        cevPhoneHookSwitchMode = 2,
        cevLineMWI = 3,
        cevLineFWDDND = 4,
        cevCallState = 5,
        cevCallInfo = 6,
        cevCallSTInfo = 7,
        cevCallDigit = 8,
        cevCallWaveRecordComplete = 9,
        cevCallWavePlayComplete = 10,
        cevCallGenerateComplete = 11,
        cevRequestComplete = 12,
        cevPhoneDevState = 13,
        cevPhoneDigit = 14,
        cevFault = 15,
    }

    public enum ControlLogLevel
    {
        cllNone = 0,
        cllLow = 1,
        cllMedium = 2,
        cllHigh = 3,
    }

    public enum ControlSpecialFlags
    {
        /// <summary>
        /// No member is 0, so the default value of this enum is not a named flag.
        /// </summary>
        csfNoPartyOffer = 1,
    }

    public enum ControlWavePlayCompleteEvent
    {
        cpcNone = 0,
        cpcClientStop = 1,
        cpcCallDisconnect = 2,
        cpcTimeout = 3,
        cpcInterDigitTimeout = 4,
        cpcExitDigit = 5,
        cpcEscapeDigit = 6,
        cpcMaxDigits = 7,
        cpcFileError = 8,
        cpcWaveError = 9,
        cpcCallReplaced = 10,
    }

    public enum ControlWaveRecordCompleteEvent
    {
        crcNone = 0,
        crcClientStop = 1,
        crcCallDisconnect = 2,
        crcTimeout = 3,
        crcExitDigit = 4,
        crcEscapeDigit = 5,
        crcFileError = 6,
        crcWaveError = 7,
        crcSilence = 8,
        crcCallReplaced = 9,
    }

    public enum ControlWaveResult
    {
        /// <summary>
        /// Success is 0, which is also the enum's default value.
        /// </summary>
        cwrSuccess = 0,
        cwrNoWaveDevice = 1,
        cwrPlaying = 2,
        cwrPlayNotActive = 3,
        cwrPlayPaused = 4,
        cwrPlayNotPaused = 5,
        cwrPlayFileOpenFailed = 6,
        cwrPlayFileCorrupted = 7,
        cwrPlayFileOutputError = 8,
        cwrPlayMemoryError = 9,
        cwrRecordCantWriteFile = 10,
        cwrRecordFailed = 11,
        cwrRecording = 12,
        cwrRecordingNotActive = 13,
        cwrRecordCantOpenFile = 14,
        cwrRecordFileWriteFailed = 15,
        cwrRecordFileNotFound = 16,
        cwrRecordFileOpenFailed = 17,
        cwrRecordFileStartFailed = 18,
        cwrRecordFileCorrupted = 19,
    }
}
