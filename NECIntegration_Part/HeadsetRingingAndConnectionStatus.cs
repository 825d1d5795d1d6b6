using System;
using System.Collections.Generic;
using System.Threading;
using SoftphoneIntegrationPartInterface;

/// <summary>
/// Contains a singleton class to receive the ringing status and the connection status of the headset.
/// </summary>
[System.Runtime.Remoting.Contexts.Synchronization]
internal sealed partial class DeviceMonitor : ContextBoundObject
{
	/// <summary>
	/// The timer used to monitor the connection status periodically.
	/// </summary>
	private readonly Timer connectionTimer;

	/// <summary>
	/// The timer to monitor the ringing status periodically.
	/// </summary>
	private readonly Timer ringingTimer;

	/// <summary>
	/// The singleton instance.
	/// </summary>
	private static readonly DeviceMonitor instance = new DeviceMonitor();

	/// <summary>
	/// The telephonyDevice.
	/// </summary>
	private ValmeRen.ITelephonyDevice telephonyDevice;

	/// <summary>
	/// Receiver for device changes.
	/// </summary>
	private a deviceReceiver;

	/// <summary>
	/// Flag which is true while calls are incoming, i.e. in the ringing state.
	/// </summary>
	private bool isRinging;

	/// <summary>
	/// Indicates if the singleton instance has been initialized.
	/// </summary>
	private bool isInitialized;

	/// <summary>
	/// indicates whether the call has an incoming call and a call answered.
	/// </summary>
	private bool callAnswered;

	/// <summary>
	/// Flag to exclude timer activities from being started at the same time
	/// </summary>
	private bool timerBusy;

	/// <summary>
	/// indicates whether a handset is on or off hook.
	/// </summary>
	private bool offHook;

	/// <summary>
	/// Contains the current deviceName.
	/// </summary>
	private string deviceName = string.Empty;

	/// <summary>
	/// The customer phone number.
	/// </summary>
	private string customerNumber;

	/// <summary>
	/// Prevents a default instance of the <see cref="DeviceMonitor"/> class from being created.
	/// </summary>
	private DeviceMonitor()
	{
		callAnswered = false;
		connectionTimer = new Timer(this.di, null, Timeout.Infinite, Timeout.Infinite);
		ringingTimer = new Timer(this.eb, null, Timeout.Infinite, Timeout.Infinite);
	}
}

/// <summary>
/// Provides a loaded, configured and found Telephone Device.
/// </summary>
internal sealed class DeviceSelector
{
	/// <summary>
	/// A reference to the connection status.
	/// </summary>
	private readonly h deviceConnectionStateChanged;

	/// <summary>
	/// Contains a list of the previous known headsets.
	/// </summary>
	private readonly System.Collections.Generic.List<ValmeRen.ITelephonyDevice> knownDevices;

	/// <summary>
	/// Contains the object to find available devices.
	/// </summary>
	private ValmeRen.TelephonyDeviceFactory deviceFactory;

	/// <summary>
	/// Timer that is used to retry to find a device.
	/// </summary>
	private System.Threading.Timer retryTimer = null;

	/// <summary>
	/// The telephony device.
	/// </summary>
	private ValmeRen.ITelephonyDevice telephonyDevice = null;

	/// <summary>
	/// Timer used to search for connected bluetooth headsets.
	/// </summary>
	private System.Windows.Threading.DispatcherTimer bluetoothSearchTimer;

	/// <summary>
	/// Indicates that we're known to be connected to a device.
	/// </summary>
	private bool isConnected = false;

	/// <summary>
	/// the object used to synchronize calls to this.
	/// </summary>
	private readonly object syncRoot = new object();

	/// <summary>
	/// Constructor which sets the delegate to hold the connection status.
	/// </summary>
	/// <param name="deviceConnectionStateChanged">Delegate to inform about device changes.</param>
	public DeviceSelector(h deviceConnectionStateChanged)
	{
		this.deviceConnectionStateChanged = deviceConnectionStateChanged;
		knownDevices = new System.Collections.Generic.List<ValmeRen.ITelephonyDevice>();
	}
}

/// <summary>
/// Window to show the current Fenlario headset status.
/// </summary>
internal sealed class StatusForm : System.Windows.Forms.Form
{
	private readonly NECIntegration_Part.NECIntegration softphoneIntegration = null;
	private DeviceSelector deviceSelector = null;
	private SoftphoneBridge bridge = null;
	private System.ComponentModel.IContainer components = null;
	private System.Windows.Forms.TextBox tbState;
	private System.Windows.Forms.TextBox tbStatus;
	private System.Windows.Forms.Label labelState;
	private System.Windows.Forms.Label labelStatus;

	public StatusForm(NECIntegration_Part.NECIntegration integration)
	{
		softphoneIntegration = integration;
		Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(string.Format("NECIntegration:HeadsetStatus: started {0}" + Environment.NewLine + " Version {1}", System.Reflection.Assembly.GetExecutingAssembly().Location, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version));
		InitializeComponent();

		DeviceSelector selector = new DeviceSelector(this.ShowDeviceName);
		selector.ek(integration.Id.Equals(integration.SoftphoneInFocus));
		deviceSelector = selector;
		bridge = new SoftphoneBridge(this, this.ShowStatus);

		//find the possible devices.
		deviceSelector.hq();
	}

	/// <summary>
	/// Passes the window handle to the softphone bridge.
	/// </summary>
	public void InitializeBridge()
	{
		Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("NECIntegration:HeadsetStatus:SetDeviceStatusChangedHandler: Setting up handler");

		bridge.bv(this.Handle);

		Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("NECIntegration:HeadsetStatus:SetDeviceStatusChangedHandler: Done ");
	}

	/// <summary>
	/// Passes a list of device names to the device selector.
	/// </summary>
	/// <param name="status">List of device names.</param>
	public void SetDeviceNames(List<string> status)
	{
		if (deviceSelector != null)
		{
			deviceSelector.ek(status);
		}
	}

	/// <summary>
	/// Passes a list of preferred devices to the device selector.
	/// </summary>
	/// <param name="status">List of device names.</param>
	public void SetPreferredDevices(List<string> status)
	{
		if (deviceSelector != null)
		{
			deviceSelector.el(status);
		}
	}

	/// <summary>
	/// Cleanup the device before shutdown.
	/// </summary>
	public void ShutdownAndClose()
	{
		deviceSelector.el(true);
		bridge.hc();
		this.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(this.StatusFormClosing);
		this.Close();
	}

	/// <summary>
	/// The delegate function to cancel closing the window.
	/// </summary>
	/// <param name="s">The event sender.</param>
	/// <param name="e">The form closing event.</param>
	private void StatusFormClosing(object s, System.Windows.Forms.FormClosingEventArgs e)
	{
		if (e.CloseReason == System.Windows.Forms.CloseReason.UserClosing)
		{
			this.Hide();
			e.Cancel = true;
		}
	}

	/// <summary>
	/// The delegate used to handle the changes of the connection status.
	/// </summary>
	/// <param name="newStatus">The message with the current connection status.</param>
	public void ShowStatus(string newStatus)
	{
		Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(string.Format("NECIntegration:HeadsetStatus: Message from the device state change event '{0}'", newStatus));

		//Post to Gui Thread, only one thread to Update Gui.
		if (this.InvokeRequired)
		{
			this.Invoke(new h(this.ShowStatus), newStatus);
		}

		else
		{
			tbStatus.Text = newStatus;     //Binding does not work because the form is disposed.           
		}

		switch (newStatus)
		{
			case "Head_set_connected":
				{
					softphoneIntegration.gx(new IntegrationState(true, string.Empty), false);
					break;
				}

			case "Head_set_not_connected":
				{
					softphoneIntegration.gx(new IntegrationState(false, string.Format(newStatus, "Fenlario")), false);
					break;
				}

			case "Searching_for_device":
				{
					softphoneIntegration.gx(new IntegrationState(false, newStatus), false);
					break;
				}
		}
	}

	/// <summary>
	/// Shows the hook state of the device.
	/// </summary>
	/// <param name="newState">The message with the current hook state.</param>
	public void ShowDeviceName(string newState)
	{
		if (this.InvokeRequired)
		{
			this.Invoke(new h(this.ShowDeviceName), newState);
			return;
		}

		tbState.Text = newState;
	}

	/// <summary>
	/// Passes the focus state to the device selector.
	/// </summary>
	/// <param name="isInFocus">true if the softphone is in focus.</param>
	public void SetFocusState(bool isInFocus)
	{
		//Pass it to the connection status instance.
		if (deviceSelector != null)
		{
			deviceSelector.ek(isInFocus);
		}
	}

	/// <summary>
	/// Clean Up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}

		base.Dispose(disposing);
	}

	/// <summary>
	/// Initialize the Form Designer
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusForm));
		this.tbState = new System.Windows.Forms.TextBox();
		this.tbStatus = new System.Windows.Forms.TextBox();
		this.labelState = new System.Windows.Forms.Label();
		this.labelStatus = new System.Windows.Forms.Label();
		this.SuspendLayout();

		//
		// tbState
		//
		this.tbState.Location = new System.Drawing.Point(102, 68);
		this.tbState.Name = "tbState";
		this.tbState.ReadOnly = true;
		this.tbState.Size = new System.Drawing.Size(257, 20);
		this.tbState.TabIndex = 9;
		this.tbState.TabStop = false;
		this.tbState.Text = "OffHook";

		//
		// tbStatus
		//
		this.tbStatus.Location = new System.Drawing.Point(102, 36);
		this.tbStatus.Name = "tbStatus";
		this.tbStatus.ReadOnly = true;
		this.tbStatus.Size = new System.Drawing.Size(257, 20);
		this.tbStatus.TabIndex = 8;
		this.tbStatus.TabStop = false;
		this.tbStatus.Text = "Connected";

		//
		// labelState
		//
		this.labelState.AutoSize = true;
		this.labelState.Location = new System.Drawing.Point(8, 71);
		this.labelState.Name = "labelState";
		this.labelState.Size = new System.Drawing.Size(75, 13);
		this.labelState.TabIndex = 7;
		this.labelState.Text = "Off- On Hook:";

		//
		// labelStatus
		//
		this.labelStatus.AutoSize = true;
		this.labelStatus.Location = new System.Drawing.Point(8, 39);
		this.labelStatus.Name = "labelStatus";
		this.labelStatus.Size = new System.Drawing.Size(90, 13);
		this.labelStatus.TabIndex = 6;
		this.labelStatus.Text = "Headset Status:";

		//
		// StatusForm
		//
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(370, 136);
		this.Controls.Add(this.tbState);
		this.Controls.Add(this.tbStatus);
		this.Controls.Add(this.labelState);
		this.Controls.Add(this.labelStatus);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.Name = "NECIntegration_Part:HeadetForm";
		this.Text = "Headset Status";
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StatusFormClosing);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
