/*
 * Hosts the status window and ties the headset provider and the Bria client to the integration.
 * The constructor starts the headset provider with UpdateDeviceServiceStatus as its callback.
 * ConnectToMeltafenBria then creates the Bria client with UpdateSoftphoneStatus as its callback
 * and subscribes to the client's name and audio-device events. Softphone status strings become
 * IntegrationState values. The audio input device the softphone reports picks the headset used for
 * call control. Callbacks from other threads are moved to the form's thread before they touch
 * controls or the headset provider. StopAndClose undoes the setup in reverse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using SoftphoneIntegrationPartInterface;

namespace PrineFen
{
    /// <summary>
    /// The plug-in's window on its worker thread: it shows the softphone and device status, owns
    /// the Bria client and the headset provider, and forwards headset device changes.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// Compared with each device entry's Type; the first entry that matches is the one used.
        /// </summary>
        private const string AUDIO_INPUT_DEVICE_TYPE = "input";

        private readonly HeadsetProvider headsetProvider;
        /// <summary>
        /// Null until ConnectToMeltafenBria runs; StopAndClose dereferences it.
        /// </summary>
        private BriaClient briaClient;
        private readonly MeltafenBriaIntegration meltafenBriaIntegration;

        private IContainer components;
        private Button buttonHide;
        private TextBox textBoxDeviceStatus;
        private TextBox textBoxSoftphoneStatus;
        private Label label2;
        private Label label1;

        /// <summary>
        /// Write-only: the value is handed to the headset provider and not kept here.
        /// </summary>
        public bool IsInFocus
        {
            set
            {
                if (headsetProvider != null)
                {
                    headsetProvider.IsInFocus = value;
                }
            }
        }

        public MainForm(MeltafenBriaIntegration meltafenBriaIntegration)
        {
            this.meltafenBriaIntegration = meltafenBriaIntegration;
            InitializeComponent();
            headsetProvider = new HeadsetProvider(UpdateDeviceServiceStatus);
            // The form starts in focus only when this integration's Id equals the integration's
            // SoftphoneInFocus value.
            headsetProvider.IsInFocus = meltafenBriaIntegration.Id.Equals(meltafenBriaIntegration.SoftphoneInFocus);
            headsetProvider.Start();
        }

        /// <summary>
        /// Creates the Bria client and starts connecting; the connection state arrives later
        /// through UpdateSoftphoneStatus.
        /// </summary>
        public void ConnectToMeltafenBria()
        {
            // Each call creates and subscribes a new client and replaces the reference to the old
            // one.
            briaClient = new BriaClient(UpdateSoftphoneStatus);
            briaClient.OnSoftphoneNameUpdate += OnSoftphoneNameUpdate;
            briaClient.OnAudioDeviceStatusUpdate += OnAudioDeviceStatusUpdate;
            // Reading Handle creates the window handle, so the client gets a valid handle even
            // though the form is never shown.
            briaClient.Connect(Handle);
        }

        /// <summary>
        /// Requires ConnectToMeltafenBria to have run first. The headsets the provider held are
        /// released with the form.
        /// </summary>
        public void StopAndClose()
        {
            // The device list is copied before Stop, so the headsets that were held are still
            // disposed after the provider stops.
            var devices = headsetProvider.availableDevices.ToList();
            headsetProvider.Stop(false);
            devices.ForEach(device => device.Dispose());
            // Handlers are removed before Disconnect, so later events from the client no longer
            // call into the integration.
            briaClient.OnSoftphoneNameUpdate -= OnSoftphoneNameUpdate;
            briaClient.OnAudioDeviceStatusUpdate -= OnAudioDeviceStatusUpdate;
            briaClient.Disconnect();
            // A programmatic Close has a reason other than UserClosing, so MainForm_FormClosing
            // lets it go through.
            Close();
        }

        public void DeviceAdded(List<string> usbDevicePaths)
        {
            // Exceptions are logged and swallowed, so a failing device change never reaches the
            // host.
            try
            {
                Logger.Write("MELTAFENBRIA MainForm.DeviceAdded");
                headsetProvider.DeviceAdded(usbDevicePaths);
            }
            catch (Exception exception)
            {
                Logger.Write("MELTAFENBRIA MainForm.DeviceAdded exception: " + exception.Message);
            }
        }

        public void DeviceRemoved(List<string> usbDevicePaths)
        {
            try
            {
                Logger.Write("MELTAFENBRIA MainForm.DeviceRemoved");
                headsetProvider.DeviceRemoved(usbDevicePaths);
            }
            catch (Exception exception)
            {
                Logger.Write("MELTAFENBRIA MainForm.DeviceRemoved exception: " + exception.Message);
            }
        }

        private void OnSoftphoneNameUpdate(object sender, BriaClient.OnSoftphoneNameUpdateArgs e)
        {
            // Forwarded on the thread that raised the event; unlike the status callbacks, it is
            // not marshalled to the form's thread.
            meltafenBriaIntegration.UpdateSoftphoneName(e.SoftphoneName);
        }

        /// <summary>
        /// The audio input device selected in the softphone is the plug-in's audio input device,
        /// and the attached headset with that audio device becomes the call control device.
        /// </summary>
        private void OnAudioDeviceStatusUpdate(object sender, BriaClient.OnAudioDeviceStatusUpdateArgs e)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the call and returns at once, so the raising thread does not
                // wait for the headset update.
                BeginInvoke(new EventHandler<BriaClient.OnAudioDeviceStatusUpdateArgs>(OnAudioDeviceStatusUpdate), sender, e);
                return;
            }

            // If no entry has the input type, neither the integration nor the headset provider is
            // updated.
            foreach (var details in e.DeviceDetails)
            {
                if (details.Type == AUDIO_INPUT_DEVICE_TYPE)
                {
                    meltafenBriaIntegration.UpdateAudioInputDevice(details.DeviceName);
                    headsetProvider.UpdateCurrentDevice(details.DeviceName);
                    break;
                }
            }
        }

        #region GUI code

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close is turned into a hide; closes from the plug-in still go through.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                this.Hide();
                e.Cancel = true;
            }
        }

        public void UpdateSoftphoneStatus(string msg)
        {
            // Status callbacks arrive on other threads; Invoke re-runs this on the form's thread.
            if (this.InvokeRequired)
            {
                // Invoke blocks the caller until the form's thread has applied the text and
                // updated the state.
                this.Invoke(new UpdateStatusMessageDelegate(this.UpdateSoftphoneStatus), new object[] { msg });
                return;
            }

            this.textBoxSoftphoneStatus.Text = msg;

            // Only two strings are recognised. Any other text, such as an error message, is still
            // shown in the text box, but the integration is sent NOTCONNECTED rather than that
            // text.
            switch (msg)
            {
                case BriaClient.CONNECTED:
                    this.meltafenBriaIntegration.UpdateState(new IntegrationState(true, String.Empty));
                    break;
                case BriaClient.NOHEADSET:
                    this.meltafenBriaIntegration.UpdateState(new IntegrationState(false, BriaClient.NOHEADSET));
                    break;
                default:
                    this.meltafenBriaIntegration.UpdateState(new IntegrationState(false, BriaClient.NOTCONNECTED));
                    break;
            }
        }

        public void UpdateDeviceServiceStatus(string msg)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateStatusMessageDelegate(this.UpdateDeviceServiceStatus), new object[] { msg });
                return;
            }

            // Device status is only displayed and is not passed on to the integration.
            this.textBoxDeviceStatus.Text = msg;
        }

        private void buttonHide_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The initial texts set here stay in the text boxes until the first status callback
        /// replaces them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.buttonHide = new Button();
            this.textBoxDeviceStatus = new TextBox();
            this.textBoxSoftphoneStatus = new TextBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // buttonHide
            // 
            this.buttonHide.DialogResult = DialogResult.Cancel;
            this.buttonHide.Location = new Point(283, 78);
            this.buttonHide.Name = "buttonHide";
            this.buttonHide.Size = new Size(75, 23);
            this.buttonHide.TabIndex = 10;
            this.buttonHide.Text = "Hide";
            this.buttonHide.UseVisualStyleBackColor = true;
            this.buttonHide.Click += new EventHandler(this.buttonHide_Click);
            // 
            // textBoxDeviceStatus
            // 
            this.textBoxDeviceStatus.Location = new Point(102, 44);
            this.textBoxDeviceStatus.Name = "textBoxDeviceStatus";
            this.textBoxDeviceStatus.ReadOnly = true;
            this.textBoxDeviceStatus.Size = new Size(257, 20);
            this.textBoxDeviceStatus.TabIndex = 9;
            this.textBoxDeviceStatus.TabStop = false;
            this.textBoxDeviceStatus.Text = "No headset available";
            // 
            // textBoxSoftphoneStatus
            // 
            this.textBoxSoftphoneStatus.Location = new Point(102, 12);
            this.textBoxSoftphoneStatus.Name = "textBoxSoftphoneStatus";
            this.textBoxSoftphoneStatus.ReadOnly = true;
            this.textBoxSoftphoneStatus.Size = new Size(257, 20);
            this.textBoxSoftphoneStatus.TabIndex = 8;
            this.textBoxSoftphoneStatus.TabStop = false;
            this.textBoxSoftphoneStatus.Text = "Not connected to MeltaFen Bria";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(8, 47);
            this.label2.Name = "label2";
            this.label2.Size = new Size(75, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Device status:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(8, 15);
            this.label1.Name = "label1";
            this.label1.Size = new Size(90, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Softphone status:";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(370, 112);
            this.Controls.Add(this.buttonHide);
            this.Controls.Add(this.textBoxDeviceStatus);
            this.Controls.Add(this.textBoxSoftphoneStatus);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "MainForm";
            this.Text = "Fenlario MeltaFen Bria Integration";
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
