/*
 * Hosts the integration as a form that implements ISoftphoneInterface. The constructor builds the
 * Lync client and starts the headset provider. The host then forwards focus and USB device changes
 * to the provider and starts the Lync connect. Lync reports status back through
 * UpdateSoftphoneStatus, which raises an IntegrationState on the host delegate, and StopAndClose
 * tears both down.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CytaDor.DeviceApis.UsbDeviceInformation;
using SoftphoneIntegrationPartInterface;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace LyncIntegration.Integration
{
    internal class MainForm : Form, ISoftphoneInterface
    {
        private HeadsetProvider headsetProvider;
        private Lync lyncClient;
        private readonly SoftphoneIntegrationStateChangeEventDelegate softphoneIntegrationStateChangeEventDelegate;
        private IContainer components;

        /// <summary>
        /// Write-only: the value goes straight to the headset provider and is not kept here.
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

        /// <summary>
        /// Passes UpdateSoftphoneStatus to the Lync client as its status callback, so the status
        /// strings it reports reach the host delegate.
        /// </summary>
        public MainForm(SoftphoneIntegrationStateChangeEventDelegate softphoneIntegrationStateChangeEventDelegate)
        {
            Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("LYNC MainForm");
            this.softphoneIntegrationStateChangeEventDelegate = softphoneIntegrationStateChangeEventDelegate;

            // Start with skype integration
            this.lyncClient = new Lync(UpdateSoftphoneStatus);

            // create and start the headset provider
            this.headsetProvider = new HeadsetProvider();
            headsetProvider.Start();
        }

        public void DevicesAdded(UsbHidDeviceInfo deviceinfo)
        {
            if (headsetProvider != null)
            {
                headsetProvider.DeviceAdded(deviceinfo);
            }
        }

        public void DevicesRemoved(UsbHidDeviceInfo deviceinfo)
        {
            if (headsetProvider != null)
            {
                headsetProvider.DeviceRemoved(deviceinfo);
            }
        }

        public void ConnectToSoftphone()
        {
            Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("LYNC Initial Lync connect attempt started");
            // Must run before StopAndClose, which sets lyncClient to null; a call after that
            // throws NullReferenceException.
            lyncClient.Connect();
            Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("LYNC Initial Lync connect attempt completed");
        }

        public void StopAndClose()
        {
            // The headset provider is stopped first, then Lync is disconnected and disposed, and
            // only then is the form closed.
            headsetProvider.Stop();
            lyncClient.Disconnect();
            lyncClient.Dispose();       // for some unknown reason not doing this leaves the process running.
            lyncClient = null;
            Close();
        }

        public void UpdateSoftphoneStatus(string msg)
        {
            try
            {
                // Only the exact, case-sensitive string "Connected" counts as connected. Any other
                // message, such as "connected" or an error text, is reported as not connected,
                // with a hint to start the client and log in. A null msg throws here and is caught
                // below.
                if (msg.Equals("Connected"))
                {
                    // BeginInvoke runs the host delegate on a thread-pool thread, so this returns
                    // without waiting for the host.
                    softphoneIntegrationStateChangeEventDelegate.BeginInvoke(new IntegrationState(true, string.Empty), null, null);
                }
                else
                {
                    // send not connected
                    softphoneIntegrationStateChangeEventDelegate.BeginInvoke(new IntegrationState(false, String.Format("Make sure {0} is running and you are logged in", "Microsoft Skype for Business")), null, null);
                }
            }
            catch (Exception e)
            {
                // The failure is only logged; no state reaches the host for this message.
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("LYNC UpdateSoftphoneStatus exception: " + e.Message);
            }
        }
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(352, 141);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "Fenlario Microsoft Lync Presence";
            this.ResumeLayout(false);
		}

		#endregion
    }
}
