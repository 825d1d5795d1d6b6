/*
 * Hosts a MEF-exported softphone integration plugin that runs a MainForm on its own long-running
 * worker thread with a message loop. Start creates the form on that thread, sets IsStarted,
 * signals the waiting caller, then connects and runs Application.Run. A fault continuation resets
 * the state and raises ExceptionFromWorkerThread. Device and stop requests from other threads are
 * marshalled onto the form thread with Invoke, and they are skipped while no form exists. State
 * and device-name changes reach listeners through PropertyChanged.
 */
namespace PrineFen
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Microsoft.Practices.EnterpriseLibrary.Logging;
    using SoftphoneIntegrationPartInterface;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// <para>This plugin is for the Meltafen Bria integration module</para>
    /// </summary>
    [Export(typeof(ISoftphoneIntegrationPart))]
    public class MeltafenBriaIntegration : ISoftphoneIntegrationPart, INotifyPropertyChanged
    {
        private const string INTEGRATION_MODULE_NAME = "MeltaFen Integration Module";
        /// <summary>
        /// Returned by Id, and compared against the value set in SoftphoneInFocus to decide whether
        /// this plugin has focus.
        /// </summary>
        private static readonly Guid id = new Guid("8DC8CC06-697B-4CBB-8856-80F5224BFBA4");
        /// <summary>
        /// Value returned by GnpPreferredSoftphoneId.
        /// </summary>
        private const int GNP_SP_SKYPE = 7;

        /// <summary>
        /// Created on the worker thread in Start and set back to null inside Stop's invoked
        /// delegate. Callers test it for null before invoking onto the form.
        /// </summary>
        private MainForm mainForm;

        // Used to indicate whether the module is in focus
        private bool isInFocus;
        /// <summary>
        /// Starts as Guid.Empty, so the plugin is not in focus until SoftphoneInFocus is set to its
        /// Id.
        /// </summary>
        private Guid softphoneInFocus;

        /// <summary>
        /// Occurs when property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public MeltafenBriaIntegration()
        {
            softphoneInFocus = Guid.Empty;
            // Check if softphone installed, in case it's is not installed, set an informative message
            var softphoneName = BriaClient.InstalledSoftphoneName;
            // A null or empty name counts as not installed, and in that case SoftphoneName stays
            // null.
            IsSoftphoneInstalled = !string.IsNullOrEmpty(softphoneName);

            if (IsSoftphoneInstalled)
            {
                SoftphoneName = softphoneName;
            }
            // Initial not-connected state with a hint message, which UpdateState later replaces.
            CurrentIntegrationState = new IntegrationState(false, String.Format("Make sure the softphone is running and you are logged in"));
        }

        internal void UpdateState(IntegrationState state, bool force = false)
        {
            // A state equal to the current one by IntegrationState.Equals raises no event unless
            // force is true, which re-announces an unchanged state.
            if (!force && CurrentIntegrationState.Equals(state))
            {
                return;
            }

            CurrentIntegrationState = state;

            NotifyPropertyChanged("CurrentIntegrationState");
        }

        public void UpdateCallControlDevice(string usbDevicePath, string deviceName)
        {
            Logger.Write(String.Format("MELTAFENBRIA MELTAFENBRIAIntegration.UpdateCallControlDevice. New call control device: {0}", deviceName));
            CallControlDevice = deviceName;

            NotifyPropertyChanged("CallControlDevice");
        }

        public void UpdateAudioInputDevice(string deviceName)
        {
            Logger.Write(String.Format("MELTAFENBRIA MELTAFENBRIAIntegration.UpdateAudioInputDevice. New audio input device: {0}", deviceName));
            AudioInputDevice = deviceName;

            NotifyPropertyChanged("AudioInputDevice");
        }

        public void UpdateSoftphoneName(string softphoneName)
        {
            SoftphoneName = softphoneName;

            NotifyPropertyChanged("SoftphoneName");
        }

        internal void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void DeviceAdded(List<string> usbDevicePaths)
        {
            // The lambda reads this.mainForm when it runs on the form thread, not when it is
            // created.
            Action<List<string>> deviceAdded = device =>
            {                    
                this.mainForm.DeviceAdded(device);
            };

            if (mainForm != null)
            {
                try
                {
                    // Invoke blocks the caller until the form thread has run the delegate.
                    // Exceptions from the delegate, or from a form that can no longer be invoked,
                    // are logged here instead of being passed to the caller.
                    mainForm.Invoke(deviceAdded, new object[] { usbDevicePaths });
                }
                catch (Exception ex)
                {
                    Logger.Write("MELTAFENBRIA DeviceAdded invoke exception " + ex.Message);
                }
            }
        }

        public void DeviceRemoved(List<string> usbDevicePaths)
        {
            Action<List<string>> deviceRemoved = device =>
            {
                this.mainForm.DeviceRemoved(device);
            };

            if (mainForm != null)
            {
                try
                {
                    // Same marshalling as DeviceAdded, and failures are likewise only logged.
                    mainForm.Invoke(deviceRemoved, new object[] { usbDevicePaths });
                }
                catch (Exception ex)
                {
                    Logger.Write("MELTAFENBRIA DeviceRemoved invoke exception " + ex.Message);
                }
            }
        }

        public event ChangedHandler<Exception> ExceptionFromWorkerThread;

        #region ISoftphoneIntegrationPart

        public Version Version
        {
            get
            {
                // Reports the version of the assembly that contains this plugin.
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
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
            get { return GNP_SP_SKYPE; }
        }

        public Guid Id
        {
            get
            {
                return id;
            }
        }

        public string Name
        {
            get
            {
                return INTEGRATION_MODULE_NAME;
            }
        }

        public string SoftphoneName { get; internal set; }

        public bool IsSetPresenceSupported
        {
            get { return false; }
        }

        public bool IsStarted { get; private set; }

        public bool IsCallControlDeviceSupported
        {
            get { return false; }
        }

        public string CallControlDevice { get; set; }

        public bool IsAudioInputDeviceSupported
        {
            get { return false; }
        }

        public string AudioInputDevice { get; set; }

        public bool IsAudioOutputDeviceSupported
        {
            get { return false; }
        }

        public string AudioOutputDevice { get; set; }

        public Guid SoftphoneInFocus
        {
            get
            {
                return softphoneInFocus;
            }
            set
            {
                softphoneInFocus = value;
                // True only when the focused id equals this plugin's Id. Guid.Empty or another
                // plugin's id clears it.
                isInFocus = this.Id.Equals(softphoneInFocus);

                if (isInFocus)
                {
                    Logger.Write("MELTAFENBRIA is in focus");
                }

                // Before Start has built the form, the flag is kept only in isInFocus, and Start
                // copies it onto the form later.
                if (mainForm != null)
                    mainForm.IsInFocus = isInFocus;
            }
        }

        public IntegrationState CurrentIntegrationState { get; private set; }

        public bool IsSoftphoneInstalled { get; private set; }

        public bool SetPresenceEnabled { get; set; }

        public void Start()
        {
            // Calling Start again while it is already started does nothing.
            if (IsStarted)
            {
                return;
            }

            Logger.Write("MELTAFENBRIA Starting Integration thread");
            // Lets Start block until the worker thread has built the form.
            var mainFormStartedEvent = new AutoResetEvent(false);

            // LongRunning suits this task because Application.Run blocks its thread for the whole
            // lifetime of the form. The form is created on that thread, so its handle belongs to
            // it.
            Task.Factory.StartNew(() =>
                {
                    this.mainForm = new MainForm(this);
                    // Signalled once the form is constructed and before connecting, so Start does
                    // not wait for the connection. IsStarted is set first, so a fault continuation
                    // always clears it after.
                    this.IsStarted = true;
                    mainFormStartedEvent.Set();

                    // Applies any focus that was set before the form existed.
                    this.mainForm.IsInFocus = this.isInFocus;

                    // Connect to MeltaFen Bria
                    this.mainForm.ConnectToMeltafenBria();
                    
                    // Run the message loop for the form on this thread
                    Application.Run();
                    
                }, TaskCreationOptions.LongRunning)
                .ContinueWith(o =>
                {
                    // Runs only when the task faults (OnlyOnFaulted). It resets to the initial
                    // not-connected state and notifies listeners.
                    UpdateState(new IntegrationState(false, String.Format("Make sure the softphone is running and you are logged in")));
                    // The task has faulted (an exception has happened/been thrown)
                    this.IsStarted = false;

                    if (o.Exception != null)
                    {
                        // The task's Exception is an AggregateException, and InnerException is the
                        // exception the worker thread threw.
                        Logger.Write("MELTAFENBRIA task exception: " + o.Exception.InnerException.Message);

                        if (ExceptionFromWorkerThread != null)
                        {
                            ExceptionFromWorkerThread(this, o.Exception.InnerException);
                        }
                    }
                },
                TaskContinuationOptions.OnlyOnFaulted);

            // Waits at most 10 000 ms for the form to be constructed.
            if (!mainFormStartedEvent.WaitOne(10000))
            {
                // After the timeout Start returns, but the worker task keeps running and may still
                // create the form and set IsStarted later.
                Logger.Write("MELTAFENBRIA integration did not start");
                return;
            }

            Logger.Write("MELTAFENBRIA integration is now started");
        }

        public void Stop()
        {
            if (!IsStarted)
            {
                return;
            }

            Logger.Write("MELTAFENBRIA Stopping Integration thread");
            try
            {
                // The delegate runs on the form thread. There ExitThread ends that thread's
                // Application.Run loop, which lets the worker task complete.
                mainForm.Invoke((Action)(() =>
                {
                    Logger.Write("MELTAFENBRIA Stopping Invoke");

                    mainForm.StopAndClose();
                    // From here on, the device methods and the focus setter skip the form.
                    mainForm = null;

                    Application.ExitThread();
                }));
            }
            catch (Exception ex)
            {
                Logger.Write("MELTAFENBRIA Stopping Invoke Exception " + ex.Message);
            }
            // IsStarted is cleared even when Invoke threw, so a later Start builds a new form.
            this.IsStarted = false;
        }
        #endregion
    }
}
