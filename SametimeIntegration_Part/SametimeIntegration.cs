/*
 * Exposes Sametime as a MEF-exported softphone integration part whose device and focus work runs
 * on a dedicated worker thread that hosts a MainForm. Start launches that thread, which builds the
 * form, stores it in _queueFenlarioDevicesChanged, marks the part started and runs a message loop.
 * Device, focus and Stop calls are then handed to the worker through that form. Stop runs Shutdown
 * there, which closes the form, clears the field and ends the loop. Integration state and device
 * names are published through PropertyChanged, and a failed startup is reported through
 * ExceptionFromWorkerThread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using SoftphoneIntegrationPartInterface;

namespace SametimeIntegration_Part
{
    /// <summary>
    /// Exported to MEF under the ISoftphoneIntegrationPart contract, so a composition container can
    /// discover and create it.
    /// </summary>
    [Export(typeof (ISoftphoneIntegrationPart))]
    public class SametimeIntegration : ISoftphoneIntegrationPart, INotifyPropertyChanged
    {
        public const string SOFTPHONE_NAME = "IBM Sametime";
        /// <summary>
        /// Backing delegate for PropertyChanged; it is null until the first handler is added and
        /// becomes null again after the last one is removed.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Worker form; it is null before the worker thread starts and again once Shutdown has run,
        /// which is why callers check it before use.
        /// </summary>
        private MainForm _queueFenlarioDevicesChanged;
        /// <summary>
        /// True only while SoftphoneInFocus equals this part's Id; it is recomputed on every set.
        /// </summary>
        private bool _softphoneInFocus;
        private ChangedHandler<Exception> _threadExceptionChanged;
        private Guid _softphoneInFocusGuid;

        private bool _isStarted;

        private string _selectedCallControlDevice;
        private string _audioInputDevice;
        private string _audioOutputDevice;

        private IntegrationState _integrationState;
        // Flag whether softphone is installed.
        private bool _softphoneInstalled;
        private bool _setPresenceEnabled;

        /// <summary>
        /// Fixed identity returned by Id and compared against SoftphoneInFocus.
        /// </summary>
        private static readonly Guid Sametime = new Guid("{AE30782D-8202-4d06-88CF-0F79D8053545}");

        public SametimeIntegration()
        {
            this._softphoneInFocusGuid = Guid.Empty;
            // The part starts as not synchronized, with the resource message filled in from
            // SoftphoneName.
            this.SetCurrentIntegrationState(new IntegrationState(false, string.Format(Properties.Resources.SyncStateMessage, this.SoftphoneName)));
            // No handler can be attached while the constructor runs, so this raise reaches no
            // subscriber.
            this.RaisePropertyChanged(ObservableName.CurrentIntegrationState);
            // The installation check runs once here; IsSoftphoneInstalled only returns the stored
            // result.
            this.SetSoftphoneInstalled(CheckSoftphoneSupport());
        }


        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                var previousHandler = this._propertyChanged;
                PropertyChangedEventHandler handler;
                // Lock-free add: build the combined delegate from a snapshot and publish it only
                // if the field still holds that snapshot; otherwise retry with the value another
                // thread stored.
                do
                {
                    handler = previousHandler;
                    var newHandler = (PropertyChangedEventHandler) Delegate.Combine(handler, value);
                    previousHandler = Interlocked.CompareExchange(ref this._propertyChanged, newHandler, handler);
                } while (previousHandler != handler);
            }
            remove
            {
                var previousHandler = this._propertyChanged;
                PropertyChangedEventHandler handler;
                do
                {
                    handler = previousHandler;
                    // Delegate.Remove yields null when the last handler goes, which returns the
                    // field to its empty state.
                    var newHandler = (PropertyChangedEventHandler) Delegate.Remove(handler, value);
                    previousHandler = Interlocked.CompareExchange(ref this._propertyChanged, newHandler, handler);
                } while (previousHandler != handler);
            }
        }

        internal void UpdateIntegrationState(IntegrationState state)
        {
            // Equal states are ignored, so subscribers only hear about real changes.
            if (this.CurrentIntegrationState.Equals(state))
            {
                return;
            }

            this.SetCurrentIntegrationState(state);
            this.RaisePropertyChanged(ObservableName.CurrentIntegrationState);
        }

        public void UpdateCallControlDevice(string usbDevicePath, string deviceName)
        {
            Logger.Write(string.Format("CallControlDevice changed to: {0}", deviceName));
            this.CallControlDevice = deviceName;
            this.RaisePropertyChanged(PropertyName.CallControlDevice);
        }

        public void UpdateAudioInputDevice(string deviceName)
        {
            Logger.Write(string.Format("Audio input device changed to: {0}", deviceName));
            this.AudioInputDevice = deviceName;
            this.RaisePropertyChanged(ObservableName.AudioInputDevice);
        }

        public void DeviceAdded(List<string> usbDevicePaths)
        {
            try
            {
                // The firmware work is handed to _queueFenlarioDevicesChanged rather than run on the
                // caller's thread.
                var deviceChanged = (Action<List<string>>) this.DeviceAdd;
                // Before Start and after Stop there is no form, so the device list is dropped.
                // Invoke blocks this caller until DeviceAdd has run on the form's thread, so
                // exceptions thrown there reach the catch below.
                if (this._queueFenlarioDevicesChanged != null)
                    this._queueFenlarioDevicesChanged.Invoke(deviceChanged, usbDevicePaths);
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("Sametime Part DeviceAdded exception: {0}", ex.Message));
            }
        }

        public void DeviceRemoved(List<string> usbDevicePaths)
        {
            Action<List<string>> deviceChanged = this.DeviceRemove;
            // Same hand-off as DeviceAdded, but with no catch, so any failure reaches the caller.
            if (this._queueFenlarioDevicesChanged != null)
                this._queueFenlarioDevicesChanged.Invoke(deviceChanged, usbDevicePaths);
        }

        public event ChangedHandler<Exception> ExceptionFromWorkerThread
        {
            add
            {
                var previousHandler = this._threadExceptionChanged;
                ChangedHandler<Exception> handler;
                do
                {
                    handler = previousHandler;
                    // Same compare-and-swap retry pattern as PropertyChanged.
                    var newHandler = (ChangedHandler<Exception>) Delegate.Combine(handler, value);
                    previousHandler = Interlocked.CompareExchange(ref this._threadExceptionChanged, newHandler, handler);
                } while (previousHandler != handler);
            }
            remove
            {
                var previousHandler = this._threadExceptionChanged;
                ChangedHandler<Exception> handler;
                do
                {
                    handler = previousHandler;
                    var newHandler = (ChangedHandler<Exception>) Delegate.Remove(handler, value);
                    previousHandler = Interlocked.CompareExchange(ref this._threadExceptionChanged, newHandler, handler);
                } while (previousHandler != handler);
            }
        }

        public Version Version
        {
            get
            {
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
            get
            {
                return 5;
            }
        }

        public Guid Id
        {
            get { return Sametime; }
        }

        public string Name
        {
            get { return "Sametime"; }
        }

        public string SoftphoneName
        {
            get { return "IBM Sametime"; }
        }

        public bool IsSetPresenceSupported
        {
            get { return false; }
        }

        public bool IsStarted
        {
            get { return this._isStarted; }
        }

        private void SetIsStarted(bool value)
        {
            this._isStarted = value;
        }

        public bool IsCallControlDeviceSupported
        {
            get { return false; }
        }

        public string CallControlDevice
        {
            get { return this._selectedCallControlDevice; }
            set { this._selectedCallControlDevice = value; }
        }

        public bool IsAudioInputDeviceSupported
        {
            get { return false; }
        }

        public string AudioInputDevice
        {
            get { return this._audioInputDevice; }
            set { this._audioInputDevice = value; }
        }

        public bool IsAudioOutputDeviceSupported
        {
            get { return false; }
        }

        public string AudioOutputDevice
        {
            get { return this._audioOutputDevice; }
            set { this._audioOutputDevice = value; }
        }

        public Guid SoftphoneInFocus
        {
            get { return this._softphoneInFocusGuid; }
            set
            {
                this._softphoneInFocusGuid = value;
                // Any Guid other than Id, including Guid.Empty, means this softphone is not in
                // focus.
                this._softphoneInFocus = this.Id.Equals(this._softphoneInFocusGuid);

                if (this._softphoneInFocus)
                {
                    Logger.Write("Sametime in focus.");
                }

                // Once the worker exists, the focus flag is forwarded on every set, for losing
                // focus as well as gaining it.
                if (this._queueFenlarioDevicesChanged != null)
                {
                    this._queueFenlarioDevicesChanged.QueueSoftphoneInFocusState(this._softphoneInFocus);
                }
            }
        }

        public IntegrationState CurrentIntegrationState
        {
            get { return this._integrationState; }
        }

        private void SetCurrentIntegrationState(IntegrationState value)
        {
            this._integrationState = value;
        }

        public bool IsSoftphoneInstalled
        {
            get { return this._softphoneInstalled; }
        }

        private void SetSoftphoneInstalled(bool value)
        {
            this._softphoneInstalled = value;
        }

        private static bool CheckSoftphoneSupport()
        {
            return SametimeConnection.IsSupportedClient();
        }

        public bool SetPresenceEnabled
        {
            get { return this._setPresenceEnabled; }
            set { this._setPresenceEnabled = value; }
        }

        public void Start()
        {
            // Calling Start again while the part is running does nothing.
            if (this.IsStarted)
            {
                return;
            }
            Logger.Write("Starting Sametime Part.");
            
            var startedEvent = new AutoResetEvent(false);
            
            // LongRunning asks for a dedicated thread, which suits Initialize because
            // Application.Run keeps that thread busy until Shutdown.
            var initializeTask = Task.Factory.StartNew(() => this.Initialize(startedEvent), TaskCreationOptions.LongRunning);
            
            // Runs only if Initialize throws; a normal exit after Shutdown completes the task
            // without calling InitializeFailed.
            initializeTask.ContinueWith(this.InitializeFailed, TaskContinuationOptions.OnlyOnFaulted);
            
            // Waits at most 10 seconds (10 * 1000 ms) for initialization to signal.
            if (!startedEvent.WaitOne(10 * 1000))
            {
                // A timeout does not cancel the task. If Initialize throws before signalling, the
                // full 10 seconds pass; if it finishes late, IsStarted turns true after Start has
                // returned.
                Logger.Write("Sametime Part did not start");
                return;
            }

            Logger.Write("Sametime Part Started");
        }

        public void Stop()
        {
            if (!this.IsStarted)
            {
                return;
            }
            Logger.Write("Stopping Sametime Part.");
            
            var shutdownEvent = new AutoResetEvent(false);
            // Shutdown must run on the worker thread, because Application.ExitThread ends the
            // message loop of the thread that calls it.
            this._queueFenlarioDevicesChanged.Invoke(new Action(() => this.Shutdown(shutdownEvent)));
            // There is no timeout here: Stop blocks until Shutdown has signalled.
            shutdownEvent.WaitOne();

            Logger.Write("Sametime Part Stopped");
            // The flag is cleared only after the worker has shut down, so a concurrent Start
            // during Stop still returns early.
            this.SetIsStarted(false);
        }

        
        internal void RaisePropertyChanged(string propertyName)
        {
            // Handlers run synchronously on whichever thread raised the change, with this part as
            // the sender.
            if (this._propertyChanged != null)
                this._propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Sametime Related Methods

        private void DeviceAdd(List<string> usbDevicePaths)
        {
            // Runs on the worker and assumes _queueFenlarioDevicesChanged is still set.
            this._queueFenlarioDevicesChanged.DeviceAdd(usbDevicePaths);
        }

        private void DeviceRemove(List<string> usbDevicePaths)
        {
            // Runs on the worker thread through the Invoke in DeviceRemoved.
            this._queueFenlarioDevicesChanged.DeviceRemove(usbDevicePaths);
        }

        /// <summary>
        /// Initialize the Sametime part in preparation for use by the Fenlario Software Host
        /// </summary>
        /// <param name="startedEvent"></param>
        private void Initialize(EventWaitHandle startedEvent)
        {
            // The form is the worker: device and focus events are invoked on this thread, whose
            // message loop runs until Shutdown. Reading Handle creates the window without showing it.
            var mainForm = new MainForm(this);
            var handle = mainForm.Handle;
            // The form is published only after its handle exists, so any caller that finds the
            // field set can hand calls to it.
            this._queueFenlarioDevicesChanged = mainForm;
            // Set before the signal, so InitializeFailed always clears it after.
            this.SetIsStarted(true);
            startedEvent.Set();
            // Application.Run without a form keeps looping until ExitThread is called on this
            // thread, so the task completes only after Shutdown.
            Application.Run();
        }

        //Cleanup when the Sametime part exits
        private void Shutdown(AutoResetEvent shutdownEvent)
        {
            // The form is closed before the field is cleared and the event is set, so Stop resumes
            // only after the form has closed.
            this._queueFenlarioDevicesChanged.StopAndClose();
            // Clearing the field makes DeviceAdded, DeviceRemoved and the SoftphoneInFocus setter
            // skip the worker from now on.
            this._queueFenlarioDevicesChanged = null;
            shutdownEvent.Set();
            // ExitThread ends the Application.Run call in Initialize once this invoked delegate
            // returns to the loop.
            Application.ExitThread();
        }

        private void InitializeFailed(Task initializeTask)
        {
            // Runs on the continuation's thread, not the worker. The state returns to not
            // synchronized, and UpdateIntegrationState announces this only if the state differed.
            this.UpdateIntegrationState(new IntegrationState(false, string.Format(Properties.Resources.SyncStateMessage, this.SoftphoneName)));
            this.SetIsStarted(false);

            if (initializeTask.Exception == null)
            {
                return;
            }
            // InnerException is the first exception wrapped in the task's AggregateException,
            // which is what Initialize threw.
            Logger.Write("Failed to synchronize with Sametime Desktop" + initializeTask.Exception.InnerException.Message);
            if (this._threadExceptionChanged != null)
            {
                // Subscribers receive this part as the sender and the exception that Initialize
                // threw.
                this._threadExceptionChanged(this, initializeTask.Exception.InnerException);
            }
        }
        #endregion
    }
}
