/*
 * Exposes the softphone integration to the host as a MEF part. The constructor resolves the
 * logger, call manager, headset provider and adaptor from the container and wires the adaptor and
 * call manager to each other. The adaptor's status strings pass through UpdateSoftphoneStatus into
 * CurrentIntegrationState, and each change is announced through PropertyChanged. Start runs the
 * headset provider and the adaptor's Connect on a long-running task. Stop disposes both and nulls
 * them, so a later Start resolves them again.
 */
using Autofac;
using SoftphoneIntegrationPartInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace GaldeviaOneXV3Integration
{
    /// <summary>
    /// The host discovers this class through the ISoftphoneIntegrationPart export contract.
    /// </summary>
    [Export(typeof(ISoftphoneIntegrationPart))]
    public class SoftphoneIntegrationPart : ISoftphoneIntegrationPart, INotifyPropertyChanged
    {
        /// <summary>
        /// Null after Stop until Start resolves a new one.
        /// </summary>
        public ISoftphone softphoneAdaptor;
        private ICallManager callManager;
        private IHeadsetProvider headsetProvider;
        private bool isInFocus;
        private ILogger logger;
        public const string SOFTPHONE_NAME_AVAYACOMMUNICATOR = "Galdevia Workplace";
        private const string INTEGRATION_MODULE_NAME = "Galdevia One-X V3 Integration Module";
        private const int GNP_SP_GALDEVIA = 2;
        /// <summary>
        /// The adaptor sends this template unformatted. UpdateSoftphoneStatus compares against it
        /// and fills {0} with the softphone name.
        /// </summary>
        public const string NOTCONNECTED = "Make sure {0} is running and you are logged in";
        public const string CONNECTED = "Connected";
        public const string NOHEADSET = "No headset available";
        /// <summary>
        /// Fixed identity of this part, returned by Id and compared with SoftphoneInFocus.
        /// </summary>
        private static readonly Guid SoftphoneId = new Guid("FEFC3178-3E2C-4C61-9A35-FF582D0CA10E");
        private Guid softphoneInFocus;
        private bool isSetPresenceEnabled;

        /// <summary>
        /// The initial not-connected state is set first. Because CurrentIntegrationState is still
        /// null, it is always stored.
        /// </summary>
        public SoftphoneIntegrationPart()
        {
            logger = IocContainer.Container.Resolve<ILogger>();
            softphoneInFocus = Guid.Empty;
            UpdateState(new IntegrationState(false, String.Format(SoftphoneIntegrationPart.NOTCONNECTED, SOFTPHONE_NAME_AVAYACOMMUNICATOR)));
            callManager = IocContainer.Container.Resolve<ICallManager>();
            headsetProvider = IocContainer.Container.Resolve<IHeadsetProvider>();
            softphoneAdaptor = IocContainer.Container.Resolve<ISoftphone>();
            softphoneAdaptor.StatusMessageDelegate = UpdateSoftphoneStatus;
            softphoneAdaptor.CallManager = callManager;
            callManager.Softphone = softphoneAdaptor;
            // Checked once here and never refreshed.
            IsSoftphoneInstalled = softphoneAdaptor.IsSoftphoneInstalled();
        }

        /// <summary>
        /// Maps adaptor messages to states. CONNECTED becomes connected with an empty message, the
        /// raw template becomes not connected with the name filled in, and any other text becomes
        /// not connected with that text.
        /// </summary>
        private void UpdateSoftphoneStatus(string msg)
        {
            try
            {
                if (msg.Equals(CONNECTED))
                {
                    UpdateState(new IntegrationState(true, String.Empty));
                }
                else if (msg.Equals(NOTCONNECTED))
                {
                    UpdateState(new IntegrationState(false, String.Format(NOTCONNECTED, SOFTPHONE_NAME_AVAYACOMMUNICATOR)));
                }
                else
                {
                    UpdateState(new IntegrationState(false, msg));
                }

            }
            catch (Exception processException)
            {
                logger.Write("AVAYAONEXV3: SoftphoneIntegrationPart.UpdateSoftphoneStatus - exception: " + processException.Message);
            }
        }

        /// <summary>
        /// A state that equals the current one, by IntegrationState.Equals, is dropped, so
        /// listeners hear only real changes.
        /// </summary>
        internal void UpdateState(IntegrationState state)
        {
            if (CurrentIntegrationState != null && CurrentIntegrationState.Equals(state))
            {
                return;
            }
            CurrentIntegrationState = state;
            NotifyPropertyChanged(nameof(CurrentIntegrationState));
        }

        internal void UpdateCallControlDevice(string usbDevicePath, string deviceName)
        {
            logger.Write("AVAYAONEXV3: SoftphoneIntegrationPart.UpdateCallControlDevice - New call control device: " + deviceName);
            CallControlDevice = deviceName;
            NotifyPropertyChanged(nameof(CallControlDevice));
        }

        internal void UpdateAudioInputDevice(string deviceName)
        {
            logger.Write("AVAYAONEXV3: SoftphoneIntegrationPart.UpdateAudioInputDevice - New audio input device: " + deviceName);
            AudioInputDevice = deviceName;
            NotifyPropertyChanged(nameof(AudioInputDevice));
        }

        /// <summary>
        /// Exceptions from the headset provider are logged and not passed to the host.
        /// </summary>
        public void DeviceAdded(List<string> usbDevicePaths)
        {
            try
            {
                headsetProvider.DeviceAdded(usbDevicePaths);
            }
            catch (Exception ex)
            {
                logger.Write("AVAYAONEXV3: SoftphoneIntegrationPart.DeviceAdded - Exception: " + ex.Message);
            }
        }

        public void DeviceRemoved(List<string> usbDevicePaths)
        {
            try
            {
                headsetProvider.DeviceRemoved(usbDevicePaths);
            }
            catch (Exception ex)
            {
                logger.Write("AVAYAONEXV3: SoftphoneIntegrationPart.DeviceRemoved - Exception: " + ex.Message);
            }
        }

        public IntegrationState CurrentIntegrationState { get; private set; }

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
            get { return GNP_SP_GALDEVIA; }
        }

        public Guid Id
        {
            get { return SoftphoneId; }
        }

        public string Name
        {
            get { return INTEGRATION_MODULE_NAME; }
        }

        public string SoftphoneName
        {
            get { return SOFTPHONE_NAME_AVAYACOMMUNICATOR; }
        }

        public bool IsSetPresenceSupported
        {
            get { return false; }
        }

        public bool IsStarted
        {
            get; private set;
        }

        public bool IsCallControlDeviceSupported
        {
            get { return false; }
        }

        public string CallControlDevice {
            get; set;
        }

        public bool IsAudioInputDeviceSupported
        {
            get { return false; }
        }

        public string AudioInputDevice {
            get; set;
        }

        public bool IsAudioOutputDeviceSupported
        {
            get
            {
                return false;
            }
        }

        public string AudioOutputDevice
        {
            get; set;
        }

        /// <summary>
        /// Focus is true only when the value equals this part's Id. Start copies the flag again,
        /// because the provider may have been replaced after focus was set.
        /// </summary>
        public Guid SoftphoneInFocus
        {
            get { return softphoneInFocus; }
            set
            {
                softphoneInFocus = value;
                isInFocus = this.Id.Equals(softphoneInFocus);
                if (isInFocus)
                {
                    logger.Write("AVAYAONEXV3: SoftphoneIntegrationPart.SoftphoneInFocus -  Galdevia one-X is in focus");
                }
                if (headsetProvider != null)
                {
                    headsetProvider.IsInFocus = isInFocus;
                }
            }
        }

        /// <summary>
        /// Raised only from the fault continuation in Start, with the task's first inner exception.
        /// </summary>
        public event ChangedHandler<Exception> ExceptionFromWorkerThread;
        public bool IsSoftphoneInstalled
        {
            get; private set;
        }
        /// <summary>
        /// Stores the value and forwards it to the call manager on every set.
        /// </summary>
        public bool SetPresenceEnabled
        {
            get
            {
                return isSetPresenceEnabled;
            }
            set
            {
                isSetPresenceEnabled = value;
                callManager.SetPresenceEnabled = isSetPresenceEnabled;
            }
        }

        /// <summary>
        /// Returns at once if already started. Otherwise it resolves again anything Stop discarded
        /// and rewires the adaptor before the worker uses it.
        /// </summary>
        public void Start()
        {
            if (IsStarted)
            {
                return;
            }
            logger.Write("AVAYAONEXV3: SoftphoneIntegrationPart.Start - Integration version: " + this.Version + ". Starting AVAYAONEXV3 Integration thread");
            if (headsetProvider == null)
            {
                headsetProvider = IocContainer.Container.Resolve<IHeadsetProvider>();
            }
            if (softphoneAdaptor == null)
            {
                softphoneAdaptor = IocContainer.Container.Resolve<ISoftphone>();
                softphoneAdaptor.StatusMessageDelegate = UpdateSoftphoneStatus;
                softphoneAdaptor.CallManager = callManager;
                callManager.Softphone = softphoneAdaptor;
            }
            var softphoneInterfaceStartedEvent = new AutoResetEvent(false);

            Task.Factory.StartNew(() =>
            {
                // Set before the signal, so a fault continuation always clears it after.
                IsStarted = true;
                softphoneInterfaceStartedEvent.Set();
                headsetProvider.IsInFocus = isInFocus;
                headsetProvider.Start();
                softphoneAdaptor.Connect();
                return;
            }, TaskCreationOptions.LongRunning).ContinueWith(o =>
            {
                UpdateState(new IntegrationState(false, String.Format(NOTCONNECTED, SoftphoneName)));
                IsStarted = false;
                if (o.Exception != null)
                {
                    logger.Write("AVAYAONEXV3: SoftphoneIntegrationPart.Start - task exception: " + o.Exception.InnerException.Message);
                    if (ExceptionFromWorkerThread != null)
                    {
                        ExceptionFromWorkerThread(this, o.Exception.InnerException);
                    }
                }
                return;
            }, TaskContinuationOptions.OnlyOnFaulted);
            // Waits at most 10 seconds for the worker to start.
            softphoneInterfaceStartedEvent.WaitOne(10000);
            // Logged even when the wait timed out.
            logger.Write("AVAYAONEXV3: SoftphoneIntegrationPart.Start - integration is now started");
        }

        /// <summary>
        /// The adaptor disconnects before it is disposed, so it unregisters while its timer still
        /// exists.
        /// </summary>
        public void Stop()
        {
            if (!IsStarted)
            {
                return;
            }
            logger.Write("AVAYAONEXV3: SoftphoneIntegrationPart.Stop - Stopping integration thread");
            if (headsetProvider != null)
            {
                headsetProvider.Dispose();
                headsetProvider = null;
            }
            if (softphoneAdaptor != null)
            {
                softphoneAdaptor.Disconnect();
                softphoneAdaptor.Dispose();
                softphoneAdaptor = null;
            }
            logger.Write("AVAYAONEXV3: SoftphoneIntegrationPart.Stop - The integration thread has stopped");
            IsStarted = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the calling thread. Nothing happens when there are no subscribers.
        /// </summary>
        internal void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
