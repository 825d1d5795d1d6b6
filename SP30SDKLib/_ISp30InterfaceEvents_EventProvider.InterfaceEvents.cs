/*
 * Implements the .NET events of _ISp30InterfaceEvents_Event for the SP30 object and undoes the COM
 * connection when the provider is collected. Each explicit event only forwards its add and remove
 * to the provider's add_ and remove_ methods. The finalizer calls Cleanup, which reads the
 * connection point and the sink helper list, unadvises each helper by its cookie and then releases
 * the connection point. Until that runs, the COM object can still call the helpers.
 */
namespace SP30SDKLib
{
    internal sealed partial class _ISp30InterfaceEvents_EventProvider
    {
        /// <summary>
        /// Explicit, so these events are reachable only through an _ISp30InterfaceEvents_Event
        /// reference; each of the twenty follows this same add and remove pattern.
        /// </summary>
        event _ISp30InterfaceEvents_OnLineStatusChangeEventHandler _ISp30InterfaceEvents_Event.OnLineStatusChange
        {
            // The delegate is passed on as given, and any check on it is left to
            // add_OnLineStatusChange.
            add { add_OnLineStatusChange(value); }
            // A new event needs just such a pair of calls to its own add_ and remove_ methods.
            remove { remove_OnLineStatusChange(value); }
        }

        event _ISp30InterfaceEvents_OnCommandResponseEventHandler _ISp30InterfaceEvents_Event.OnCommandResponse
        {
            add { add_OnCommandResponse(value); }
            remove { remove_OnCommandResponse(value); }
        }

        event _ISp30InterfaceEvents_OnToneChangeEventHandler _ISp30InterfaceEvents_Event.OnToneChange
        {
            add { add_OnToneChange(value); }
            remove { remove_OnToneChange(value); }
        }

        event _ISp30InterfaceEvents_OnInitResponseEventHandler _ISp30InterfaceEvents_Event.OnInitResponse
        {
            add { add_OnInitResponse(value); }
            remove { remove_OnInitResponse(value); }
        }

        event _ISp30InterfaceEvents_OnCidNotifyEventHandler _ISp30InterfaceEvents_Event.OnCidNotify
        {
            add { add_OnCidNotify(value); }
            remove { remove_OnCidNotify(value); }
        }

        event _ISp30InterfaceEvents_OnEndNotifyEventHandler _ISp30InterfaceEvents_Event.OnEndNotify
        {
            add { add_OnEndNotify(value); }
            remove { remove_OnEndNotify(value); }
        }

        event _ISp30InterfaceEvents_OnPresenceStatusChangeEventHandler _ISp30InterfaceEvents_Event.OnPresenceStatusChange
        {
            add { add_OnPresenceStatusChange(value); }
            remove { remove_OnPresenceStatusChange(value); }
        }

        event _ISp30InterfaceEvents_OnLampStatusChangeEventHandler _ISp30InterfaceEvents_Event.OnLampStatusChange
        {
            add { add_OnLampStatusChange(value); }
            remove { remove_OnLampStatusChange(value); }
        }

        event _ISp30InterfaceEvents_OnDispChangeEventHandler _ISp30InterfaceEvents_Event.OnDispChange
        {
            add { add_OnDispChange(value); }
            remove { remove_OnDispChange(value); }
        }

        event _ISp30InterfaceEvents_OnCommandResponseStringEventHandler _ISp30InterfaceEvents_Event.OnCommandResponseString
        {
            add { add_OnCommandResponseString(value); }
            remove { remove_OnCommandResponseString(value); }
        }

        event _ISp30InterfaceEvents_OnPlaySoundStatusChangeEventHandler _ISp30InterfaceEvents_Event.OnPlaySoundStatusChange
        {
            add { add_OnPlaySoundStatusChange(value); }
            remove { remove_OnPlaySoundStatusChange(value); }
        }

        event _ISp30InterfaceEvents_OnBtnCtrlResultEventHandler _ISp30InterfaceEvents_Event.OnBtnCtrlResult
        {
            add { add_OnBtnCtrlResult(value); }
            remove { remove_OnBtnCtrlResult(value); }
        }

        event _ISp30InterfaceEvents_OnBtnCtrlStatusEventHandler _ISp30InterfaceEvents_Event.OnBtnCtrlStatus
        {
            add { add_OnBtnCtrlStatus(value); }
            remove { remove_OnBtnCtrlStatus(value); }
        }

        event _ISp30InterfaceEvents_OnOtherPartyListResponseEventHandler _ISp30InterfaceEvents_Event.OnOtherPartyListResponse
        {
            add { add_OnOtherPartyListResponse(value); }
            remove { remove_OnOtherPartyListResponse(value); }
        }

        event _ISp30InterfaceEvents_OnOtherPartyInfoResponseEventHandler _ISp30InterfaceEvents_Event.OnOtherPartyInfoResponse
        {
            add { add_OnOtherPartyInfoResponse(value); }
            remove { remove_OnOtherPartyInfoResponse(value); }
        }

        event _ISp30InterfaceEvents_OnUnreadShortMessageResultEventHandler _ISp30InterfaceEvents_Event.OnUnreadShortMessageResult
        {
            add { add_OnUnreadShortMessageResult(value); }
            remove { remove_OnUnreadShortMessageResult(value); }
        }

        event _ISp30InterfaceEvents_OnStartCompleteEventHandler _ISp30InterfaceEvents_Event.OnStartComplete
        {
            add { add_OnStartComplete(value); }
            remove { remove_OnStartComplete(value); }
        }

        event _ISp30InterfaceEvents_OnRawLampInfoEventHandler _ISp30InterfaceEvents_Event.OnRawLampInfo
        {
            add { add_OnRawLampInfo(value); }
            remove { remove_OnRawLampInfo(value); }
        }

        event _ISp30InterfaceEvents_OnRawLampStatusChangeEventHandler _ISp30InterfaceEvents_Event.OnRawLampStatusChange
        {
            add { add_OnRawLampStatusChange(value); }
            remove { remove_OnRawLampStatusChange(value); }
        }

        event _ISp30InterfaceEvents_OnReceivedShortMessageEventHandler _ISp30InterfaceEvents_Event.OnReceivedShortMessage
        {
            add { add_OnReceivedShortMessage(value); }
            remove { remove_OnReceivedShortMessage(value); }
        }

        /// <summary>
        /// Unadvises every helper still connected and releases the connection point; failures of
        /// a COM object that is already gone are ignored.
        /// </summary>
        private void Cleanup()
        {
            // Locking the provider instance keeps Cleanup from running at the same time as other
            // code that locks the same instance.
            lock (this)
            {
                // The catch spans the whole loop and the release. An exception from one Unadvise,
                // for example on a COM object already gone, ends the remaining steps and is not
                // rethrown from the finalizer.
                try
                {
                    // Without a connection point there is nothing to unadvise or release, and the
                    // helper list is left untouched.
                    if (m_ConnectionPoint == null)
                    {
                        return;
                    }
                    // The count is read once before the loop, so with three helpers the loop
                    // visits indexes 0, 1 and 2.
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++)
                    {
                        // The list's entries come back untyped and are cast to the sink helper; a
                        // failed cast is caught like any other exception.
                        _ISp30InterfaceEvents_SinkHelper helper = ((_ISp30InterfaceEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        // Unadvise takes the cookie kept in the helper and stops the connection
                        // point from calling that helper.
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    // The release comes only after the loop, since every Unadvise call needs the
                    // connection point; the field and the list keep their values afterwards.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs on the finalizer thread when the provider is collected, so the connection is
        /// released even if no handler was ever removed.
        /// </summary>
        ~_ISp30InterfaceEvents_EventProvider()
        {
            Cleanup();
        }
    }
}
