/*
 * Relays event callbacks from the _ISp30InterfaceEvents interface to .NET delegates. Each
 * interface method has its own public delegate field, and the method calls that delegate with its
 * arguments, passed through unchanged and in the same order. Code in the same assembly creates the
 * helper through the internal constructor, which leaves every field empty. Handlers are then
 * attached by assigning the public fields.
 */
namespace SP30SDKLib
{
	/// <summary>
	/// FHidden hides the type in the type library. ClassInterfaceType.None stops an automatic class
	/// interface from being generated, so COM clients reach this object only through the
	/// _ISp30InterfaceEvents interface it implements.
	/// </summary>
	[System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public sealed class _ISp30InterfaceEvents_SinkHelper : _ISp30InterfaceEvents
    {
        /// <summary>
        /// The class never reads this value; it only sets it to zero. Any other value is written by
        /// code that holds the helper, through this public field.
        /// </summary>
        public int m_dwCookie = 0;
        public _ISp30InterfaceEvents_OnLineStatusChangeEventHandler m_OnLineStatusChangeDelegate = null;
		/// <summary>
		/// Each forwarding method follows this pattern. The null check makes an unassigned callback
		/// a silent no-op instead of a NullReferenceException. If the field holds a combined
		/// (multicast) delegate, every attached handler runs in order, and an exception thrown by a
		/// handler propagates back to the caller of this method.
		/// </summary>
		public void OnLineStatusChange(Sp30Interface a, int b, int c)
		{
			if (m_OnLineStatusChangeDelegate != null)
				m_OnLineStatusChangeDelegate(a, b, c);
		}
		public _ISp30InterfaceEvents_OnCommandResponseEventHandler m_OnCommandResponseDelegate = null;
		/// <summary>
		/// The four arguments are forwarded as received, with no range checks or conversion. For
		/// example, a call with (x, 1, 2, 3) reaches the handler as (x, 1, 2, 3).
		/// </summary>
		public void OnCommandResponse(Sp30Interface a, int b, int c, int d)
		{
			if (m_OnCommandResponseDelegate != null)
				m_OnCommandResponseDelegate(a, b, c, d);
		}
		public _ISp30InterfaceEvents_OnToneChangeEventHandler m_OnToneChangeDelegate = null;
		public void OnToneChange(Sp30Interface a, int b)
		{
			if (m_OnToneChangeDelegate != null)
				m_OnToneChangeDelegate(a, b);
		}
		public _ISp30InterfaceEvents_OnInitResponseEventHandler m_OnInitResponseDelegate = null;
		public void OnInitResponse(Sp30Interface a, int b)
		{
			if (m_OnInitResponseDelegate != null)
				m_OnInitResponseDelegate(a, b);
		}
		public _ISp30InterfaceEvents_OnCidNotifyEventHandler m_OnCidNotifyDelegate = null;
		/// <summary>
		/// The string argument is forwarded as given, so a null string reaches the handler as null.
		/// </summary>
		public void OnCidNotify(Sp30Interface a, string b, int c)
		{
			if (m_OnCidNotifyDelegate != null)
				m_OnCidNotifyDelegate(a, b, c);
		}
		public _ISp30InterfaceEvents_OnEndNotifyEventHandler m_OnEndNotifyDelegate = null;
		public void OnEndNotify(Sp30Interface a, int b)
		{
			if (m_OnEndNotifyDelegate != null)
				m_OnEndNotifyDelegate(a, b);
		}
		public _ISp30InterfaceEvents_OnPresenceStatusChangeEventHandler m_OnPresenceStatusChangeDelegate = null;
		/// <summary>
		/// Sender, string and two ints are passed positionally. The handler's parameter order must
		/// match the interface signature exactly.
		/// </summary>
		public void OnPresenceStatusChange(Sp30Interface a, string b, int c, int d)
		{
			if (m_OnPresenceStatusChangeDelegate != null)
				m_OnPresenceStatusChangeDelegate(a, b, c, d);
		}
		public _ISp30InterfaceEvents_OnLampStatusChangeEventHandler m_OnLampStatusChangeDelegate = null;
		public void OnLampStatusChange(Sp30Interface a, string b)
		{
			if (m_OnLampStatusChangeDelegate != null)
				m_OnLampStatusChangeDelegate(a, b);
		}
		public _ISp30InterfaceEvents_OnDispChangeEventHandler m_OnDispChangeDelegate = null;
		public void OnDispChange(Sp30Interface a, string b)
		{
			if (m_OnDispChangeDelegate != null)
				m_OnDispChangeDelegate(a, b);
		}
		public _ISp30InterfaceEvents_OnCommandResponseStringEventHandler m_OnCommandResponseStringDelegate = null;
		/// <summary>
		/// This callback carries a string result alongside two ints. OnCommandResponse carries a
		/// fourth int in that position, and the two are routed to separate fields.
		/// </summary>
		public void OnCommandResponseString(Sp30Interface a, int b, int c, string d)
		{
			if (m_OnCommandResponseStringDelegate != null)
				m_OnCommandResponseStringDelegate(a, b, c, d);
		}
		public _ISp30InterfaceEvents_OnPlaySoundStatusChangeEventHandler m_OnPlaySoundStatusChangeDelegate = null;
		public void OnPlaySoundStatusChange(Sp30Interface a, string b, int c, int d)
		{
			if (m_OnPlaySoundStatusChangeDelegate != null)
				m_OnPlaySoundStatusChangeDelegate(a, b, c, d);
		}
		public _ISp30InterfaceEvents_OnBtnCtrlResultEventHandler m_OnBtnCtrlResultDelegate = null;
		/// <summary>
		/// This callback and the four after it take only a string. Their handlers receive no
		/// Sp30Interface argument and cannot tell which source raised them.
		/// </summary>
		public void OnBtnCtrlResult(string a)
		{
			if (m_OnBtnCtrlResultDelegate != null)
				m_OnBtnCtrlResultDelegate(a);
		}
		public _ISp30InterfaceEvents_OnBtnCtrlStatusEventHandler m_OnBtnCtrlStatusDelegate = null;
		public void OnBtnCtrlStatus(string a)
		{
			if (m_OnBtnCtrlStatusDelegate != null)
				m_OnBtnCtrlStatusDelegate(a);
		}
		public _ISp30InterfaceEvents_OnOtherPartyListResponseEventHandler m_OnOtherPartyListResponseDelegate = null;
		public void OnOtherPartyListResponse(string a)
		{
			if (m_OnOtherPartyListResponseDelegate != null)
				m_OnOtherPartyListResponseDelegate(a);
		}
		public _ISp30InterfaceEvents_OnOtherPartyInfoResponseEventHandler m_OnOtherPartyInfoResponseDelegate = null;
		public void OnOtherPartyInfoResponse(string a)
		{
			if (m_OnOtherPartyInfoResponseDelegate != null)
				m_OnOtherPartyInfoResponseDelegate(a);
		}
		public _ISp30InterfaceEvents_OnUnreadShortMessageResultEventHandler m_OnUnreadShortMessageResultDelegate = null;
		public void OnUnreadShortMessageResult(string a)
		{
			if (m_OnUnreadShortMessageResultDelegate != null)
				m_OnUnreadShortMessageResultDelegate(a);
		}
		public _ISp30InterfaceEvents_OnStartCompleteEventHandler m_OnStartCompleteDelegate = null;
		public void OnStartComplete(string a)
		{
			if (m_OnStartCompleteDelegate != null)
				m_OnStartCompleteDelegate(a);
		}
		public _ISp30InterfaceEvents_OnRawLampInfoEventHandler m_OnRawLampInfoDelegate = null;
		/// <summary>
		/// OnRawLampInfo and OnRawLampStatusChange share one signature but have separate fields.
		/// Assigning one does not wire up the other.
		/// </summary>
		public void OnRawLampInfo(Sp30Interface a, string b)
		{
			if (m_OnRawLampInfoDelegate != null)
				m_OnRawLampInfoDelegate(a, b);
		}
		public _ISp30InterfaceEvents_OnRawLampStatusChangeEventHandler m_OnRawLampStatusChangeDelegate = null;
		public void OnRawLampStatusChange(Sp30Interface a, string b)
		{
			if (m_OnRawLampStatusChangeDelegate != null)
				m_OnRawLampStatusChangeDelegate(a, b);
		}
		public _ISp30InterfaceEvents_OnReceivedShortMessageEventHandler m_OnReceivedShortMessageDelegate = null;
		/// <summary>
		/// This callback is the only one here that forwards two strings. They arrive in the same
		/// positions as the interface declares.
		/// </summary>
		public void OnReceivedShortMessage(Sp30Interface a, string b, string c)
		{
			if (m_OnReceivedShortMessageDelegate != null)
				m_OnReceivedShortMessageDelegate(a, b, c);
		}
		/// <summary>
		/// The constructor is internal, so code outside this assembly cannot create the helper
		/// directly.
		/// </summary>
		internal _ISp30InterfaceEvents_SinkHelper()
		{
			// These assignments repeat the field initializers. A new helper therefore starts with
			// a zero value and no handlers, and every callback is ignored until a field is
			// assigned.
			m_dwCookie = 0;
			m_OnLineStatusChangeDelegate = null;
			m_OnCommandResponseDelegate = null;
			m_OnToneChangeDelegate = null;
			m_OnInitResponseDelegate = null;
			m_OnCidNotifyDelegate = null;
			m_OnEndNotifyDelegate = null;
			m_OnPresenceStatusChangeDelegate = null;
			m_OnLampStatusChangeDelegate = null;
			m_OnDispChangeDelegate = null;
			m_OnCommandResponseStringDelegate = null;
			m_OnPlaySoundStatusChangeDelegate = null;
			m_OnBtnCtrlResultDelegate = null;
			m_OnBtnCtrlStatusDelegate = null;
			m_OnOtherPartyListResponseDelegate = null;
			m_OnOtherPartyInfoResponseDelegate = null;
			m_OnUnreadShortMessageResultDelegate = null;
			m_OnStartCompleteDelegate = null;
			m_OnRawLampInfoDelegate = null;
			m_OnRawLampStatusChangeDelegate = null;
			m_OnReceivedShortMessageDelegate = null;
		}
	}
}
