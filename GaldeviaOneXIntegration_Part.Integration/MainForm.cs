/*
 * Provides a small Windows Forms window that shows one status line for the softphone connection
 * and one for the headset device service, and passes USB device changes and focus on to a
 * HeadsetProvider. The constructor creates and starts the provider, with UpdateDeviceServiceStatus
 * as its status callback. The GaldeviaClient exists only after ConnectToGaldeviaOneX runs
 * Initialize, and it reports through UpdateSoftphoneStatus. Both callbacks move themselves onto
 * the UI thread before touching controls. StopAndClose stops the provider and disconnects any
 * client that was created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using SoftphoneIntegrationPartInterface;

namespace GaldeviaOneXIntegration_Part.Integration
{
    /// <summary>
    /// Class <c>MainForm</c> shows the softphone and device status and forwards
    /// headset device changes.
    /// </summary>
    internal class MainForm : Form
    {
        private HeadsetProvider headsetProvider;
        private GaldeviaClient galdeviaClient;
        private readonly GaldeviaOneXIntegration galdeviaOneXDriverIntegration;

        private IContainer components;
        private Button buttonHide;
        private TextBox textBoxDeviceStatus;
        private TextBox textBoxSoftphoneStatus;
        private Label label2;
        private Label label1;
        private MenuStrip menuStrip1;

        /// <summary>
        /// Write-only; the value is passed through to the headset provider and is dropped if there
        /// is no provider.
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

        public MainForm(GaldeviaOneXIntegration galdeviaOneXDriverIntegration)
        {
            this.galdeviaOneXDriverIntegration = galdeviaOneXDriverIntegration;
            headsetProvider = new HeadsetProvider(UpdateDeviceServiceStatus);
            // The initial focus is true only when this integration's Id equals SoftphoneInFocus;
            // later changes arrive through IsInFocus.
            headsetProvider.IsInFocus = galdeviaOneXDriverIntegration.Id.Equals(galdeviaOneXDriverIntegration.SoftphoneInFocus);
            headsetProvider.Start();
            InitializeComponent();
        }

        public void ConnectToGaldeviaOneX()
        {
            Initialize();
        }

        /// <summary>
        /// galdeviaClient is assigned only in Initialize, so it is null until ConnectToGaldeviaOneX has
        /// run.
        /// </summary>
        public void StopAndClose()
        {
            headsetProvider.Stop();
            if (galdeviaClient != null)
            {
                galdeviaClient.Disconnect();
            }
        }

        public void DeviceAdded(List<string> usbDevicePaths)
        {
            // Exceptions from the provider are logged and swallowed, so the caller never sees
            // them; DeviceRemoved does the same but does not log the call itself.
            try
            {
                Logger.Write("AVAYAONEX MainForm.DeviceAdded");
                if (headsetProvider != null)
                {
                    headsetProvider.DeviceAdded(usbDevicePaths);
                }
            }
            catch (Exception exception)
            {
                Logger.Write("AVAYAONEX MainForm.DeviceAdded exception: " + exception.Message);
            }
        }

        public void DeviceRemoved(List<string> usbDevicePaths)
        {
            try
            {
                if (headsetProvider != null)
                {
                    headsetProvider.DeviceRemoved(usbDevicePaths);
                }
            }
            catch (Exception exception)
            {
                Logger.Write("AVAYAONEX MainForm.DeviceRemoved exception: " + exception.Message);
            }
        }
        
        public bool Initialize()
        {
            try
            {
                // The field is assigned before Connect, so if Connect throws it still refers to
                // this client, and StopAndClose will call Disconnect on it.
                galdeviaClient = new GaldeviaClient(this, UpdateSoftphoneStatus);
                // Reading Handle creates the window handle if it does not exist yet, even when the
                // form has never been shown.
                galdeviaClient.Connect(Handle);
            }
            catch (Exception)
            {
                // Any failure during construction or Connect is logged and reported as false
                // rather than thrown.
                Logger.Write("AVAYAONEX Unable to obtain Galdevia one-X COM interface");
                return false;
            }
            return true;
        }
        #region GUI code

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close started by the user only hides the window and cancels the close, so the form
            // and its connections stay alive; closes for other reasons go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                this.Hide();
                e.Cancel = true;
            }
        }

        public void UpdateSoftphoneStatus(string msg)
        {
            // On a non-UI thread the call re-runs itself synchronously on the UI thread and
            // returns, so the control and the state update only happen on the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateStatusMessageDelegate(this.UpdateSoftphoneStatus), new object[] { msg });
                return;
            }

            this.textBoxSoftphoneStatus.Text = msg;

            // Matching is on the exact text: "Connected" gives a connected state with an empty
            // message, and "No headset available" gives a disconnected state with that text. Any
            // other message gives a disconnected state with the hint "Make sure Galdevia softphone
            // is running and you are logged in".
            switch (msg)
            {
                case "Connected":
                    this.galdeviaOneXDriverIntegration.UpdateState(new IntegrationState(true, String.Empty));
                    break;
                case "No headset available":
                    this.galdeviaOneXDriverIntegration.UpdateState(new IntegrationState(false, "No headset available"));
                    break;
                default:
                    this.galdeviaOneXDriverIntegration.UpdateState(new IntegrationState(false, String.Format("Make sure {0} is running and you are logged in", "Galdevia softphone")));
                    break;
            }
        }

        /// <summary>
        /// Callback handed to HeadsetProvider; it uses the same thread marshalling as
        /// UpdateSoftphoneStatus but only sets the text box.
        /// </summary>
        public void UpdateDeviceServiceStatus(string msg)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateStatusMessageDelegate(this.UpdateDeviceServiceStatus), new object[] { msg });
                return;
            }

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
        /// Both status boxes are read-only and skip tab stops, and they show a not-connected text
        /// until the first callback arrives; the FormClosing handler is wired here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.buttonHide = new Button();
            this.textBoxDeviceStatus = new TextBox();
            this.textBoxSoftphoneStatus = new TextBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.menuStrip1 = new MenuStrip();
            this.SuspendLayout();
            // 
            // buttonHide
            // 
            this.buttonHide.DialogResult = DialogResult.Cancel;
            this.buttonHide.Location = new Point(283, 102);
            this.buttonHide.Name = "buttonHide";
            this.buttonHide.Size = new Size(75, 23);
            this.buttonHide.TabIndex = 10;
            this.buttonHide.Text = "Hide";
            this.buttonHide.UseVisualStyleBackColor = true;
            this.buttonHide.Click += new EventHandler(this.buttonHide_Click);
            // 
            // textBoxDeviceStatus
            // 
            this.textBoxDeviceStatus.Location = new Point(102, 68);
            this.textBoxDeviceStatus.Name = "textBoxDeviceStatus";
            this.textBoxDeviceStatus.ReadOnly = true;
            this.textBoxDeviceStatus.Size = new Size(257, 20);
            this.textBoxDeviceStatus.TabIndex = 9;
            this.textBoxDeviceStatus.TabStop = false;
            this.textBoxDeviceStatus.Text = "Not connected to Fenlario Device Service";
            // 
            // textBoxSoftphoneStatus
            // 
            this.textBoxSoftphoneStatus.Location = new Point(102, 36);
            this.textBoxSoftphoneStatus.Name = "textBoxSoftphoneStatus";
            this.textBoxSoftphoneStatus.ReadOnly = true;
            this.textBoxSoftphoneStatus.Size = new Size(257, 20);
            this.textBoxSoftphoneStatus.TabIndex = 8;
            this.textBoxSoftphoneStatus.TabStop = false;
            this.textBoxSoftphoneStatus.Text = "Not connected to Galdevia one-X";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(8, 71);
            this.label2.Name = "label2";
            this.label2.Size = new Size(75, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Device status:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(8, 39);
            this.label1.Name = "label1";
            this.label1.Size = new Size(90, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Softphone status:";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(370, 24);
            this.menuStrip1.TabIndex = 11;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(370, 136);
            this.Controls.Add(this.buttonHide);
            this.Controls.Add(this.textBoxDeviceStatus);
            this.Controls.Add(this.textBoxSoftphoneStatus);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Text = "Fenlario Galdevia one-X Driver";
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
