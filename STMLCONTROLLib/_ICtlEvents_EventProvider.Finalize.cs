namespace STMLCONTROLLib
{
    internal sealed partial class _ICtlEvents_EventProvider
    {
        /// <summary>
        /// Unadvises every sink still connected and releases the connection point; failures of a
        /// control that is already gone are ignored.
        /// </summary>
        public void Finalize()
        {
            lock (this)
            {
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        return;
                    }
                    int Count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < Count; index++)
                    {
                        STMLCONTROLLib._ICtlEvents_SinkHelper tempSinkHelper = ((STMLCONTROLLib._ICtlEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                }
                catch (System.Exception)
                {
                }
            }
        }
    }
}
