/*
 * Exported through MEF as a softphone integration part for the Galdevia clients. On construction
 * it reports a disconnected state and looks for an installed client among the subkeys of
 * HKLM\Software\Galdevia; that lookup sets the static `_softphoneInstalled`, which selects the
 * name `SoftphoneName` returns. `Start` creates `MainForm` on a long-running worker task, waits
 * for it to exist, and then lets the worker connect and run a message loop. `Stop` marshals
 * shutdown onto that worker thread. Device changes and the host's focus choice are forwarded to
 * `mainForm`, and every capability flag reports false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Reflection;

using GaldeviaOneXIntegration_Part.Integration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32;
using SoftphoneIntegrationPartInterface;

namespace GaldeviaOneXIntegration_Part
{
    /// <summary>
    /// The export lets a MEF container find this class as an `ISoftphoneIntegrationPart` without a
    /// direct reference.
    /// </summary>
    [Export(typeof(ISoftphoneIntegrationPart))]
    public class GaldeviaOneXIntegration : ISoftphoneIntegrationPart, INotifyPropertyChanged
    {
        public const string SOFTPHONE_NAME = "Galdevia softphone";
        private const string SOFTPHONE_NAME_AVAYAONEXAGENT = "Galdevia One-X Agent";
        private const string SOFTPHONE_NAME_AVAYAONEXCOMMUNICATOR = "Galdevia One-X Communicator";
        private const string SOFTPHONE_NAME_AVAYACOMMUNICATOR = "Galdevia Communicator";
        private const string SOFTPHONE_NAME_AVAYAAURAAGENTDESKTOP = "Galdevia Aura Agent Desktop";
        private const string SOFTPHONE_NAME_AVAYAMICROSOFTLYNC2013 = "Galdevia Microsoft Lync 2013 Integration";
        private const string INTEGRATION_MODULE_NAME = "Galdevia one-X Integration Module";

        /// <summary>
        /// Returned unchanged by `GnpPreferredSoftphoneId`.
        /// </summary>
        private const int GNP_SP_GALDEVIA = 2;

        /// <summary>
        /// The `SoftphoneInFocus` setter compares the host's value with this fixed id, so changing
        /// it means this part is no longer seen as in focus.
        /// </summary>
        private readonly static Guid id = new Guid("fff919e9-c0b8-4644-8121-9060075feaae");

        /// <summary>
        /// The field is static, so every instance shares it. Only `IsGaldeviaClientInstalled`
        /// writes it, and only when a matching subkey is found; otherwise it keeps its earlier
        /// value, which starts as `Fallback`.
        /// </summary>
        private static SoftphoneInstalled _softphoneInstalled = SoftphoneInstalled.Fallback;

        /// <summary>
        /// `mainForm` is null before `Start` and after `Stop`. A device call made then throws
        /// inside the try and is only logged.
        /// </summary>
        private MainForm mainForm;
        /// <summary>
        /// The focus flag is kept here so the worker can copy it into a form that is created after
        /// the host has already set focus.
        /// </summary>
        private bool isInFocus;
        private Guid softphoneInFocus;

        public GaldeviaOneXIntegration()
        {
            softphoneInFocus = Guid.Empty;

            CurrentIntegrationState = new IntegrationState(false, string.Format("Make sure {0} is running and you are logged in", SOFTPHONE_NAME));
            NotifyPropertyChanged("CurrentIntegrationState");
            // The registry probe runs on every construction and also decides `SoftphoneName`.
            IsSoftphoneInstalled = IsGaldeviaClientInstalled();
        }

        internal void UpdateState(IntegrationState state)
        {
            // An equal state raises no event, so subscribers see only real changes. What counts as
            // equal is decided by `IntegrationState`.
            if (CurrentIntegrationState.Equals(state))
            {
                return;
            }

            CurrentIntegrationState = state;
            NotifyPropertyChanged("CurrentIntegrationState");
        }

        public void DeviceAdded(List<string> usbDevicePaths)
        {
            try
            {
                mainForm.DeviceAdded(usbDevicePaths);
            }
            catch (Exception e)
            {
                Logger.Write("AVAYAONEX : DeviceAdded exception:" + e.Message);
            }
        }


        public void DeviceRemoved(List<string> usbDevicePaths)
        {
            try
            {
                mainForm.DeviceRemoved(usbDevicePaths);
            }
            catch (Exception e)
            {
                Logger.Write("AVAYAONEX : DeviceRemoved Exception: " + e.Message);
            }
        }

        public IntegrationState CurrentIntegrationState { get; private set; }

        public Version Version
        {
            // The version comes from the assembly that holds this class, and `Start` logs it.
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
            get { return id; }
        }

        public string Name
        {
            get { return INTEGRATION_MODULE_NAME; }
        }

        public string SoftphoneName
        {
            get
            {
                // The `Fallback` case and the default case both give the generic name, so any
                // value not listed also falls back to it.
                switch (_softphoneInstalled)
                {
                    case SoftphoneInstalled.GaldeviaOneXAgent:
                        return SOFTPHONE_NAME_AVAYAONEXAGENT;
                    case SoftphoneInstalled.GaldeviaOneXCommunicator:
                        return SOFTPHONE_NAME_AVAYAONEXCOMMUNICATOR;
                    case SoftphoneInstalled.GaldeviaCommunicator:
                        return SOFTPHONE_NAME_AVAYACOMMUNICATOR;
                    case SoftphoneInstalled.GaldeviaAuraAgentDesktop:
                        return SOFTPHONE_NAME_AVAYAAURAAGENTDESKTOP;
                    case SoftphoneInstalled.GaldeviaMicrosoftLync2013:
                        return SOFTPHONE_NAME_AVAYAMICROSOFTLYNC2013;
                    case SoftphoneInstalled.Fallback:
                        return SOFTPHONE_NAME;
                    default:
                        return SOFTPHONE_NAME;
                }
            }
        }

        public bool IsSetPresenceSupported
        {
            get { return false; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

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
            get { return softphoneInFocus; }
            set
            {
                softphoneInFocus = value;
                // Focus is true only when the host's guid equals this part's `Id`. `Guid.Empty` or
                // another part's id clears it.
                isInFocus = Id.Equals(softphoneInFocus);

                if (isInFocus)
                {
                    Logger.Write("AVAYAONEX Galdevia one-X is in focus");
                }

                if (mainForm != null)
                {
                    // If main form is null then Galdevia one-X is not running or connected and the isInFocus flag will be set later when the softphone is started
                    mainForm.IsInFocus = isInFocus;
                }
            }
        }

        internal void NotifyPropertyChanged(string propertyName)
        {
            // Raised synchronously on the calling thread, which may be the worker thread when
            // called from `UpdateState`.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raised only by the fault continuation in `Start`, with the exception that ended the
        /// worker task.
        /// </summary>
        public event ChangedHandler<Exception> ExceptionFromWorkerThread;

        public bool IsSoftphoneInstalled { get; private set; }

        private static bool IsGaldeviaClientInstalled()
        {
            Logger.Write("AVAYAONEX : Searching the registry");

            // If the key is absent the method returns false and leaves `_softphoneInstalled`
            // untouched.
            var regKey = Registry.LocalMachine.OpenSubKey(@"Software\Galdevia");
            if (regKey != null)
            {
                // The subkey names are copied into an array before the key is closed, so the loop
                // works on that snapshot.
                var keys = regKey.GetSubKeyNames();
                regKey.Close();
                foreach (var key in keys)
                {
                    // Only the first subkey containing one of these words decides the result, and
                    // later keys are not examined. Contains is case-sensitive while the switch
                    // compares in lower case, so "Galdevia one-X Agent" passes both checks.
                    if (key.Contains("Agent") || key.Contains("Communicator") || key.Contains("Aura") || key.Contains("Lync 2013"))
                    {
                        switch (key.ToLowerInvariant())
                        {
                            case "galdevia one-x agent":
                                _softphoneInstalled = SoftphoneInstalled.GaldeviaOneXAgent;

                                break;

                            case "galdevia one-x communicator":
                                _softphoneInstalled = SoftphoneInstalled.GaldeviaOneXCommunicator;

                                break;

                            case "galdevia communicator":
                                _softphoneInstalled = SoftphoneInstalled.GaldeviaCommunicator;

                                break;

                            case "avayaaurasetting-to-be-found-out-when-alex-finds-the-client-for-us":
                                _softphoneInstalled = SoftphoneInstalled.GaldeviaAuraAgentDesktop;

                                break;

                            case "galdevia microsoft lync 2013 integration":
                            case "galdevia communicator for microsoft lync 2013":
                                _softphoneInstalled = SoftphoneInstalled.GaldeviaMicrosoftLync2013;

                                break;

                            // A name that passes the word check but matches no case still counts
                            // as installed. For example, "Galdevia Aura Agent Desktop" contains
                            // "Agent", but its lower-case form matches no case, so the result is
                            // `Fallback` and `SoftphoneName` becomes "Galdevia softphone".
                            default:
                                _softphoneInstalled = SoftphoneInstalled.Fallback;

                                break;

                        }

                        Logger.Write($"AVAYAONEX IsSoftphoneInstalled: A softphone key found in HKEY_LOCAL_MACHINE\\Software\\Galdevia found: '{key}' softphoneInstalled: '{_softphoneInstalled}'");

                        return true;
                    }
                }

                Logger.Write("AVAYAONEX No softphone keys found in HKEY_LOCAL_MACHINE\\Software\\Galdevia found");

                return false;
            }

            Logger.Write(@"AVAYAONEX HKEY_LOCAL_MACHINE\Software\Galdevia not found");

            return false;
        }

        public bool SetPresenceEnabled { get; set; }

        public void Start()
        {
            // A second `Start` while running returns at once, so only one worker and one form
            // exist at a time.
            if (IsStarted)
            {
                return;
            }

            Logger.Write("AVAYAONEX Integration version: " + Version + ". Starting GaldeviaOneX Integration thread");

            var mainFormStartedEvent = new System.Threading.AutoResetEvent(false);
            // `LongRunning` asks for a dedicated thread. That thread owns `mainForm` and stays
            // inside `Application.Run` until `Stop` calls `ExitThread`.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                mainForm = new MainForm(this) { IsInFocus = isInFocus };

                // Signalled before ConnectToGaldeviaOneX, so Start does not wait for the connection
                // attempt itself. IsStarted is set first, so a fault continuation always clears it
                // after.
                IsStarted = true;
                mainFormStartedEvent.Set();

                mainForm.ConnectToGaldeviaOneX();
                // With no form argument, the message loop runs until `ExitThread` is called on
                // this same thread.
                System.Windows.Forms.Application.Run();
            }, System.Threading.Tasks.TaskCreationOptions.LongRunning).ContinueWith(o =>
            {
                // Because of `OnlyOnFaulted`, this runs only when the worker throws. A normal end
                // after `Stop` skips it. The reset state uses the current `SoftphoneName`.
                UpdateState(new IntegrationState(false, string.Format("Make sure {0} is running and you are logged in", SoftphoneName)));
                IsStarted = false;

                if (o.Exception != null)
                {
                    // The task wraps the thrown exception in an `AggregateException`, so the inner
                    // exception is the one logged and passed on.
                    Logger.Write("AVAYAONEX task exception: " + o.Exception.InnerException.Message);

                    if (ExceptionFromWorkerThread != null)
                    {
                        ExceptionFromWorkerThread(this, o.Exception.InnerException);
                    }
                }
            }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);

            // Blocks the caller for at most 10 seconds until the worker has created mainForm.
            if (!mainFormStartedEvent.WaitOne(10000)) // 10 seconds
            {
                // On timeout nothing is undone. The worker may still create the form and set
                // `IsStarted` later.
                Logger.Write("AVAYAONEX integration did not start");
                return;
            }

            Logger.Write("AVAYAONEX integration is now started");
        }

        public void Stop()
        {
            // `Stop` does nothing before `Start` or after a fault continuation has cleared
            // `IsStarted`.
            if (!IsStarted)
            {
                return;
            }

            Logger.Write("AVAYAONEX Stopping GaldeviaOneX Integration thread");
            // `Invoke` runs the delegate on the worker thread that owns the form and blocks until
            // it finishes. `ExitThread` then ends `Application.Run`, so the task completes without
            // a fault and the continuation does not run.
            mainForm.Invoke((Action)(() =>
            {
                mainForm.StopAndClose();
                mainForm = null;
                System.Windows.Forms.Application.ExitThread();
            }));

            // `IsStarted` is cleared only after the form has been closed and nulled, so a later
            // `Start` builds a fresh worker.
            IsStarted = false;
        }
    }
}
