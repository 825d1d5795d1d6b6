/*
 * Adapts the Calranex IP Communicator softphone to the host's softphone integration contract,
 * exported through MEF as an ISoftphoneIntegrationPart. The constructor checks the registry for
 * the install; Start then checks the device bridge registration and, if that passes, attaches to a
 * SharedSoftphoneInfoManager. The manager's SharedInfoUpdated event drives OnSharedInfoUpdated,
 * which recalculates CurrentIntegrationState and copies device names. Each state or device change
 * is reported to listeners through PropertyChanged. Stop detaches from the manager and resets the
 * state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Reflection;

using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32;
using SharedSoftphoneInfo;
using SoftphoneIntegrationPartInterface;

namespace CalranexIPCommunicatorIntegration_Part
{
	[Export(typeof (ISoftphoneIntegrationPart))]
	public class CalranexIPCommunicatorIntegration : ISoftphoneIntegrationPart, INotifyPropertyChanged
	{
		/// <summary>
		/// Returned by Id; it is what RegisterClient receives and what SoftphoneInFocus is compared
		/// against.
		/// </summary>
		private static readonly Guid s_idCalranexIPCommunicatorIntegration = new Guid("1ADF5B2B-533C-4201-84A0-95B27481F182");

		/// <summary>
		/// Serialises OnSharedInfoUpdated, which runs both from Start and from the manager's event.
		/// </summary>
		private readonly object m_lock;
		private bool m_fIsStarted;
		private SharedSoftphoneInfoManager m_sharedInfoManager;
		private string m_sCallControlDevice;
		private string m_sAudioInputDevice;
		private string m_sAudioOutputDevice;
		private Guid m_softphoneInFocus;

		public CalranexIPCommunicatorIntegration()
		{
			m_lock = new object();
			// Installation is checked once here; IsSoftphoneInstalled is not refreshed later.
			SetIsSoftphoneInstalled(IsCalranexIPCommunicatorInstalled());
			CurrentIntegrationState = new IntegrationState(false,
				String.Format("{0} is not started", SoftphoneName));
		}

		#region ISoftphoneIntegrationPart Members

		public event PropertyChangedEventHandler PropertyChanged;

		public void Start()
		{
			Logger.Write("BroadVoiceIntegration.Start");

			SetIntegrationState(IsCalranexIPCommunicatorHookedUp());
			// Start relies on this exact text, which only IsCalranexIPCommunicatorHookedUp produces
			// when the bridge class key does not name "DeviceBridge"; changing either string
			// silently breaks the early exit.
			if (CurrentIntegrationState.Information == "Not installed")
			{
				return;
			}

			// Set before registration, so IsStarted stays true even if the try block below fails
			// and only logs.
			m_fIsStarted = true;

			try
			{
				m_sharedInfoManager = new SharedSoftphoneInfoManager();
				m_sharedInfoManager.RegisterClient(Id);
				m_sharedInfoManager.SharedInfoUpdated += OnSharedInfoUpdated;
				// Called directly with null arguments so the state and device names are computed
				// at once rather than waiting for the first shared update.
				OnSharedInfoUpdated(null, null);
			}
			catch (Exception)
			{
				Logger.Write("Exception in SharedSoftphoneInfoManager:RegisterClient");
			}
		}

		public void Stop()
		{
			Logger.Write("BroadVoiceIntegration.Stop");

			m_fIsStarted = false;

			SetIntegrationState(new IntegrationState(false, String.Format("{0} is not started", SoftphoneName)));

			// Stop monitoring shared softphone information

			try
			{
				// If Stop runs without a manager having been created, this line throws on null and
				// the empty catch absorbs it; the state has already been reset above.
				m_sharedInfoManager.SharedInfoUpdated -= OnSharedInfoUpdated;
				m_sharedInfoManager.UnregisterClient();
				m_sharedInfoManager.Dispose();
				m_sharedInfoManager = null;
			}
			catch (Exception)
			{
			}
		}

		public Version Version
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version; }
		}

		public bool IsLyncSoftphone
		{
			get { return false; }
		}

		public bool IsSdkSoftphone
		{
			get { return false; }
		}

		public int GnpPreferredSoftphoneId
		{
			get { return 1; }
		}

		public Guid Id
		{
			get { return s_idCalranexIPCommunicatorIntegration; }
		}

		public string Name
		{
			get { return "CalranexIPCommunicator Integration Part"; }
		}

		public string SoftphoneName
		{
			get { return "Calranex IP Communicator"; }
		}

		public bool IsSoftphoneInstalled { get; private set; }

		private void SetIsSoftphoneInstalled(bool isInstalled)
		{
			IsSoftphoneInstalled = isInstalled;
		}

		public bool IsStarted
		{
			get { return m_fIsStarted; }
		}

		public bool SetPresenceEnabled { get; set; }

		public bool IsSetPresenceSupported
		{
			get { return false; }
		}

		public IntegrationState CurrentIntegrationState { get; private set; }

		/// <summary>
		/// Every state change goes through here so that listeners see a CurrentIntegrationState
		/// notification.
		/// </summary>
		private void SetIntegrationState(IntegrationState integrationState)
		{
			CurrentIntegrationState = integrationState;
			RaisePropertyChanged("CurrentIntegrationState");
		}

		public bool IsCallControlDeviceSupported
		{
			get { return true; }
		}

		public string CallControlDevice
		{
			get { return m_sCallControlDevice; }
			// Notifies on every assignment, even when the value is unchanged.
			set
			{
				m_sCallControlDevice = value;
				RaisePropertyChanged("CallControlDevice");
			}
		}

		public bool IsAudioInputDeviceSupported
		{
			get { return true; }
		}

		public string AudioInputDevice
		{
			get { return m_sAudioInputDevice; }
			set
			{
				m_sAudioInputDevice = value;
				RaisePropertyChanged("AudioInputDevice");
			}
		}

		public bool IsAudioOutputDeviceSupported
		{
			get { return true; }
		}

		public string AudioOutputDevice
		{
			get { return m_sAudioOutputDevice; }
			set
			{
				m_sAudioOutputDevice = value;
				RaisePropertyChanged("AudioOutputDevice");
			}
		}

		public Guid SoftphoneInFocus
		{
			get { return m_softphoneInFocus; }
			set
			{
				m_softphoneInFocus = value;
				if (m_sharedInfoManager != null)
				{
					// Keeps the shared focus flag in line with the host's choice; a selection made
					// before Start is not pushed, because m_sharedInfoManager does not exist yet.
					m_sharedInfoManager.IsInFocus = value == Id;
				}
			}
		}

		public event ChangedHandler<Exception> ExceptionFromWorkerThread;

		#endregion

		#region NotUsed<ISoftphoneIntegrationPart>

		public void DeviceAdded(List<string> usbDevicePaths)
		{
		}

		public void DeviceRemoved(List<string> usbDevicePaths)
		{
		}

		#endregion

		#region Helper Functions

		private void OnSharedInfoUpdated(object sender, EventArgs e)
		{
			lock (m_lock)
			{
				Logger.Write(String.Format("Info. ReferenceCount: {0}, Connect: {1}, Reay: {2}",
					m_sharedInfoManager.ReferenceCount, m_sharedInfoManager.IsSoftphoneConnected, m_sharedInfoManager.IsSoftphoneReady));

				// A ReferenceCount above 1 appears to mean another client besides this one is
				// registered; for example a count of 2 with IsSoftphoneConnected true takes this
				// branch, while a count of 1 falls to the not-started state.
				if (m_sharedInfoManager.ReferenceCount > 1
					&& m_sharedInfoManager.IsSoftphoneConnected)
				{
					// Connected mirrors IsSoftphoneReady: when ready, Information is empty,
					// otherwise it reads "Calranex IP Communicator is not started".
					SetIntegrationState(new IntegrationState(m_sharedInfoManager.IsSoftphoneReady, m_sharedInfoManager.IsSoftphoneReady
						? String.Empty : String.Format("{0} is not started", SoftphoneName)));

					// Device names are copied only when ready; otherwise the previous names are
					// kept.
					if (CurrentIntegrationState.Connected)
					{
						CallControlDevice = m_sharedInfoManager.CallControlDeviceName;
						AudioInputDevice = m_sharedInfoManager.AudioInputDeviceName;
						AudioOutputDevice = m_sharedInfoManager.AudioOutputDeviceName;
						Logger.Write("Call Control Device: " + CallControlDevice);
					}
				}
				else
				{
					SetIntegrationState(new IntegrationState(false,
						String.Format("{0} is not started", SoftphoneName)));
				}
			}
		}

		/// <summary>
		/// Both results have Connected false; only the Information text differs, and Start uses
		/// that text to decide whether to continue.
		/// </summary>
		private IntegrationState IsCalranexIPCommunicatorHookedUp()
		{
			var fIsHookedUp = false;

			var clsidKey = Registry.LocalMachine.OpenSubKey(
				@"SYSTEM\CurrentControlSet\Control\Class\{AAEE170C-293B-45E8-B17C-49299052AC23}");

			if (clsidKey != null)
			{
				var enumeratorNameValue = clsidKey.GetValue("EnumeratorName");
				if (enumeratorNameValue != null)
				{
				    var sEnumeratorName = enumeratorNameValue as string;
				    // A missing or non-string EnumeratorName leaves fIsHookedUp false, which
				    // yields "Not installed".
				    if (sEnumeratorName != null)
				    {
				        fIsHookedUp = (sEnumeratorName == "DeviceBridge");
				    }
				    clsidKey.Close();
				}

				clsidKey.Close();
			}

			return fIsHookedUp
				? new IntegrationState(false, SoftphoneName + " is not started")
				: new IntegrationState(false, "Not installed");
		}

		/// <summary>
		/// Static because the constructor calls it before any instance state is needed.
		/// </summary>
		private static bool IsCalranexIPCommunicatorInstalled()
		{
			var softwareKey = Registry.LocalMachine.OpenSubKey(
				@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{048247AE-FAF0-4F7D-903B-841CD346E903}");

			if (softwareKey != null)
			{
				var path = (string) softwareKey.GetValue("InstallLocation");
				// The uninstall key alone is not enough: it must also carry an InstallLocation
				// value to count as installed.
				if (path != null)
				{
					Logger.Write("CalranexIPCommunicatorInstalled:" + path);
					softwareKey.Close();
					return true;
				}
				else
				{
					softwareKey.Close();
				}
			}
			return false;
		}

		#endregion

		#region Property Changed funtions

		/// <summary>
		/// Internal rather than private, so other code in the assembly can raise notifications;
		/// nothing is sent while no handler is attached.
		/// </summary>
		internal void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
