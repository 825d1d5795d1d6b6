using SoftphoneIntegrationPartInterface;
using System;
using System.Threading;

/// <summary>
/// Connects the softphone interface with the headset status window.
/// </summary>
internal sealed partial class SoftphoneBridge : a
{
	/// <summary>
	/// Is the SP handle loaded.
	/// </summary>
	private bool softphoneLoaded = false;

	/// <summary>
	/// Handle of the SP application
	/// </summary>
	private IntPtr softphoneHandle;

	/// <summary>
	/// The handle of the main data part of the SP
	/// </summary>
	private IntPtr mainDataHandle = IntPtr.Zero;

	/// <summary>
	/// the reference to the headset status window
	/// </summary>
	private readonly StatusForm statusForm;

	/// <summary>
	/// A timer used while the softphone is being configured.
	/// </summary>
	private System.Threading.Timer configureTimer = null;

	/// <summary>
	/// A timer which is created stopped.
	/// </summary>
	private readonly System.Threading.Timer handleCheckTimer;

	/// <summary>
	/// The delegate which receives status messages.
	/// </summary>
	private readonly h statusChanged;

	/// <summary>
	/// the object which synchronizes the access to this instance.
	/// </summary>
	private readonly object syncRoot = new object();

	/// <summary>
	/// the reference to the singleton telephone head set status object
	/// </summary>
	private readonly DeviceMonitor deviceMonitor;

	/// <summary>
	/// Interface of the softphone SDK.
	/// </summary>
	private SP30SDKLib.Sp30Interface softphone = null;

	/// <summary>
	/// These signatures decide which overload each callback field binds to, so editing a parameter
	/// type silently redirects that callback to a different method.
	/// </summary>
	private delegate void HoldChangeHandler(int p0);

	private delegate void MuteChangeHandler(int p0);

	private delegate void AnswerHandler(int p0);

	private delegate void HangUpHandler(int p0);

	private delegate void RejectHandler(int p0);

	private delegate void DialHandler(string p0);

	private delegate void NumberHandler(string p0);

	private delegate void TextHandler(string p0);

	private delegate void FlagHandler(bool p0);

	private delegate void VolumeHandler(int p0);

	private delegate void ProfileHandler(int p0);

	private delegate void SelectHandler(int p0);

	private delegate void ActiveHandler(bool p0);

	private delegate void IndexHandler(int p0);

	private delegate void LevelHandler(int p0);

	private delegate void EnabledHandler(bool p0);

	private delegate void NameHandler(int p0, string p1);

	/// <summary>
	/// Each delegate is created once and held in a readonly field, so the same instance stays
	/// reachable for as long as this bridge lives.
	/// </summary>
	private readonly HoldChangeHandler holdChangeCallback;

	private readonly MuteChangeHandler muteChangeCallback;

	private readonly AnswerHandler answerCallback;

	private readonly RejectHandler rejectCallback;

	private readonly HangUpHandler hangUpCallback;

	private readonly DialHandler dialCallback;

	private readonly NumberHandler numberCallback;

	private readonly TextHandler textCallback;

	private readonly FlagHandler flagCallback;

	private readonly VolumeHandler volumeCallback;

	private readonly SelectHandler selectCallback;

	private readonly ProfileHandler profileCallback;

	private readonly ActiveHandler activeCallback;

	private readonly IndexHandler indexCallback;

	private readonly LevelHandler levelCallback;

	private readonly EnabledHandler enabledCallback;

	private readonly NameHandler nameCallback;

	/// <summary>
	/// Initializes a new instance of the <see cref="SoftphoneBridge"/> class.
	/// </summary>
	/// <param name="integration">The headset status window.</param>
	/// <param name="registerForDeviceChanged">Method which receives status messages.</param>
	public SoftphoneBridge(StatusForm integration, h registerForDeviceChanged)
	{
		statusForm = integration;
		statusChanged = registerForDeviceChanged;
		// Readonly, so this bridge keeps the instance obtained here for its whole lifetime.
		deviceMonitor = DeviceMonitor.di();

		// All callbacks must be assigned in this constructor because their fields are readonly.
		holdChangeCallback = new SoftphoneBridge.HoldChangeHandler(this.cb);
		muteChangeCallback = new SoftphoneBridge.MuteChangeHandler(this.cc);
		answerCallback = new SoftphoneBridge.AnswerHandler(this.cd);
		rejectCallback = new SoftphoneBridge.RejectHandler(this.ce);
		hangUpCallback = new SoftphoneBridge.HangUpHandler(this.cf);
		dialCallback = new SoftphoneBridge.DialHandler(this.bv);
		numberCallback = new SoftphoneBridge.NumberHandler(this.bw);
		// flagCallback and textCallback both name bx; the bool and string overloads are picked by
		// delegate type. The same applies to the bv and bw bindings.
		flagCallback = new SoftphoneBridge.FlagHandler(this.bx);
		textCallback = new SoftphoneBridge.TextHandler(this.bx);
		volumeCallback = new SoftphoneBridge.VolumeHandler(this.bz);
		selectCallback = new SoftphoneBridge.SelectHandler(this.ca);
		profileCallback = new SoftphoneBridge.ProfileHandler(this.bv);
		activeCallback = new SoftphoneBridge.ActiveHandler(this.bw);
		indexCallback = new SoftphoneBridge.IndexHandler(this.bw);
		levelCallback = new SoftphoneBridge.LevelHandler(this.bx);
		nameCallback = new SoftphoneBridge.NameHandler(this.bv);
		enabledCallback = new SoftphoneBridge.EnabledHandler(this.bv);

		//register a timer callback
		handleCheckTimer = new System.Threading.Timer(this.bw, null, Timeout.Infinite, Timeout.Infinite);
	}
}
