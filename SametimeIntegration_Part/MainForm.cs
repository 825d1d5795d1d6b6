using System;
using System.Windows.Forms;
using SametimeIntegration_Part.Integration.Properties;

/// <summary>
/// Main form of the integration.
/// </summary>
internal sealed partial class MainForm : System.Windows.Forms.Form
{
    private DeviceManager _devicesManager;
	private SametimeConnection _eventListener;

    private global::SametimeIntegration_Part.SametimeIntegration _sametimeIntegration;

    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.TextBox _hookStatusTextBox;
    private System.Windows.Forms.TextBox _commStatusTextBox;
    private System.Windows.Forms.Label _label1;
    private System.Windows.Forms.Label _label2;

    #region Constructor

    /// <summary>
    /// Construct and initialize Form.
    /// </summary>
    public MainForm(SametimeIntegration_Part.SametimeIntegration sametimeIntegration)
    {
        // Kept so the softphone focus check below can compare this integration's Id.
        _sametimeIntegration = sametimeIntegration;
        
        //
        // Required for Windows Form Designer support
        //
        InitializeComponent();

        // The device manager must exist before EnableCallController and Start, which run next.
        _devicesManager = new DeviceManager(new LogMessageHandler(DeviceChanged));
        
        // The call controller is enabled only when this integration's Id equals the one currently in
        // focus.
        EnableCallController(sametimeIntegration.Id.Equals(sametimeIntegration.SoftphoneInFocus));
        
        // Start device management.
        _devicesManager.Start();

        // The plugin connection is created last and stays idle until SetWindowHandle arms its
        // connect timer.
        _eventListener = new SametimeConnection(new LogMessageHandler(ConnectionStatusChanged));
    }

    #endregion


    #region Windows Form Designer generated code

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
    protected override void Dispose(bool disposing)
    {
        // Only managed designer components are released, and only on an explicit Dispose, not from
        // the finalizer.
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }
    #endregion
}
