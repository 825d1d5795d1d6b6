/*
 * Reports whether Microsoft Teams is installed and running, as an integration part that MEF can
 * discover. The constructor checks registry keys and a roaming app-data folder once to set
 * IsSoftphoneInstalled, and starts in the not-connected state. Start arms a timer that polls every
 * 10 seconds for a Teams process. Each poll passes a connected or not-connected IntegrationState
 * to UpdateState, which raises PropertyChanged only when the state differs. Stop disables the
 * timer but keeps it, so a later Start reuses the same instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32;
using SoftphoneAddRemoveExFeatureInterface;
using SoftphoneIntegrationPartInterface;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Timer = System.Timers.Timer;

namespace TeamsIntegration
{
    /// <summary>
    /// The Export attribute lets a MEF container find this class as an ISoftphoneIntegrationPart.
    /// </summary>
    [Export(typeof (ISoftphoneIntegrationPart))]
    public class TeamsIntegration : ISoftphoneIntegrationPart, INotifyPropertyChanged, ISoftphoneAddRemoveExFeatureInterface
    {
        /// <summary>
        /// Fixed identity returned by Id; the SoftphoneInFocus setter compares incoming GUIDs
        /// against it.
        /// </summary>
        private static readonly Guid id = new Guid("1F1DE11A-D984-46ED-9270-94CCEFA0D896");

        public const string SOFTPHONE_NAME = "Microsoft Teams";
        private const string INTEGRATION_MODULE_NAME = "Microsoft Teams Integration Module";
        private const int GNP_SP_MS_OC = 0;
        /// <summary>
        /// Message carried by every not-connected state, both the initial one and the one set when
        /// no Teams process is found.
        /// </summary>
        private const string NOT_CONNECTED = "Make sure Microsoft Teams is running and you are logged in";

        
        /// <summary>
        /// Written only by the SoftphoneInFocus setter.
        /// </summary>
        private bool isInFocus;
        private Guid softphoneInFocus;
        private bool isSetPresenceEnabled;
        /// <summary>
        /// Created on the first Start and kept after Stop, so its Elapsed handler is attached only
        /// once.
        /// </summary>
        private Timer checkTeamsRunningTimer;

        public event PropertyChangedEventHandler PropertyChanged;        

        public TeamsIntegration()
        {
            
            softphoneInFocus = Guid.Empty;

            // The state stays not-connected until the first timer tick, which fires one interval
            // (10 seconds) after Start.
            CurrentIntegrationState = new IntegrationState(false, NOT_CONNECTED);

            // Installation is checked once here and never re-evaluated, so installing Teams later
            // is not reflected in this instance.
            IsSoftphoneInstalled = IsTeamsInstalled();

        }

        internal void UpdateState(IntegrationState state)
        {
            // A poll that returns the same result as the last one changes nothing and raises no
            // event, as judged by IntegrationState.Equals. For example, the state changes from
            // (false, NOT_CONNECTED) to (true, empty) once when Teams starts, and further polls
            // are ignored.
            if (CurrentIntegrationState.Equals(state))
            {
                return;
            }
            CurrentIntegrationState = state;
            // The string must match the property name so that listeners bound to
            // CurrentIntegrationState refresh.
            NotifyPropertyChanged("CurrentIntegrationState");
        }

        #region Lync USB Device dependent functions

        /// <summary>
        /// Device notifications are accepted and ignored; this part does not track devices.
        /// </summary>
        public void DeviceAdded(UsbHidDeviceInfo deviceinfo)
        {
            return;
        }

        public void DeviceRemoved(UsbHidDeviceInfo deviceinfo)
        {
        }

        public void DeviceAdded(List<string> usbDevicePaths)
        {
        }

        public void DeviceRemoved(List<string> usbDevicePaths)
        {
        }

        public event ChangedHandler<Exception> ExceptionFromWorkerThread;

        #endregion

        #region ISoftphoneIntegrationPart members

        public Version Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public bool IsLyncSoftphone { get { return true; } }

        public bool IsSdkSoftphone
        {
            get { return false; }
        }
        public int GnpPreferredSoftphoneId
        {
            get { return GNP_SP_MS_OC; }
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
            get { return SOFTPHONE_NAME; }
        }

        public bool IsSetPresenceSupported
        {
            get { return true; }
        }

        public bool IsStarted { get; private set; }

        public bool IsCallControlDeviceSupported
        {
            get { return true; }
        }

        public string CallControlDevice
        {
            get { return "*"; }
        }

        public bool IsAudioInputDeviceSupported
        {
            get { return true; }
        }

        public string AudioInputDevice
        {
            get { return "*"; }
        }

        public bool IsAudioOutputDeviceSupported
        {
            get { return true; }
        }

        public string AudioOutputDevice
        {
            get { return "*"; }
        }

        public Guid SoftphoneInFocus
        {
            get { return softphoneInFocus; }
            set
            {
                softphoneInFocus = value;
                // Focus holds only when the GUID equals this part's id. The initial Guid.Empty
                // therefore means not in focus.
                isInFocus = Id.Equals(softphoneInFocus);
                if (isInFocus)
                {
                    Logger.Write("Teams is in focus");
                }
            }
        }

        public IntegrationState CurrentIntegrationState { get; private set; }

        public bool IsSoftphoneInstalled { get; private set; }

        /// <summary>
        /// Returns true only when the key opens; the opened key is closed at once. Any exception,
        /// such as a permissions error, is swallowed and reported as false.
        /// </summary>
        private static bool DoesSubKeyExist(RegistryKey rootKey, string subKeyAsString)
        {
            try
            {
                Logger.Write("TEAMS Integration: Check for registry key: " + rootKey.Name + "\\" + subKeyAsString);
                var key = rootKey.OpenSubKey(subKeyAsString, false);
                if (key != null)
                {
                    key.Close();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Tries the sources in order: the machine App Paths key, then the user Teams and App Paths
        /// keys, then the roaming AppData\Microsoft\Teams folder. The first hit returns true.
        /// </summary>
        private static Boolean IsTeamsInstalled()
        {

            string[] ComputerSubKeyLocations =
                    {
                              @"Software\Microsoft\Windows\CurrentVersion\App Paths\ms-teams.exe"
                    };

            foreach (string subKeyLocation in ComputerSubKeyLocations)
            {
                if ( DoesSubKeyExist(Registry.LocalMachine, subKeyLocation) )
                {
                    Logger.Write("TEAMS is installed");
                    return true;
                }
            }

            string[] UserSubKeyLocations =
                    {
                              @"Software\Microsoft\Teams",
                              @"Software\Microsoft\Windows\CurrentVersion\App Paths\ms-teams.exe",
                    };

            foreach (string subKeyLocation in UserSubKeyLocations)
            {
                if ( DoesSubKeyExist(Registry.CurrentUser, subKeyLocation) )
                {
                    Logger.Write("TEAMS is installed");
                    return true;
                }
            }

            string sAppFolder;

            try
            {
                sAppFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Teams";

                if (Directory.Exists(sAppFolder))
                {
                    Logger.Write("TEAMS is installed");
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failure while resolving or probing the folder counts as not installed, even
                // though the registry checks already ran.
                Logger.Write(String.Format("TEAMS Integration: IsTeamsInstalled() Exception: {0}", ex.Message));
                return false;
            }

            Logger.Write("TEAMS is NOT installed");
               
            return false;

        }

        #endregion

        #region ISoftphoneAddRemoveExFeatureInterface members
        /// <summary>
        /// Only stores the flag; nothing in this class reads it to change its behaviour.
        /// </summary>
        public bool SetPresenceEnabled { get { return isSetPresenceEnabled; } set { isSetPresenceEnabled = value; } }
        #endregion

        public void Start()
        {
            // Repeated Start calls do nothing while the integration is started.
            if (IsStarted)
            {
                return;
            }

            Logger.Write("TEAMS Starting Teams Integration");

            if (checkTeamsRunningTimer == null)
            {
                checkTeamsRunningTimer = new Timer();
                checkTeamsRunningTimer.Elapsed += OnTimedEvent;
            }

            // Check teams running every 10 seconds
            checkTeamsRunningTimer.Interval = 10000;
            // Setting Enabled starts the timer. Because AutoReset is left at its default of true,
            // it keeps firing every interval until Stop. Elapsed runs on a thread-pool thread, so
            // UpdateState and PropertyChanged are raised off the caller's thread.
            checkTeamsRunningTimer.Enabled = true;

            Logger.Write("TEAMS integration is now started");
            IsStarted = true;
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                // Check whether either Teams client process is running
                var workProcessInstances = Process.GetProcessesByName("Teams");
                // Process names are given without ".exe". A match on either name counts as
                // running.
                var personalProcessInstances = Process.GetProcessesByName("ms-teams");

                // If the process is running, TEAMS integration is connected.
                if (workProcessInstances.Any() || personalProcessInstances.Any())
                {
                    UpdateState(new IntegrationState(true, string.Empty));
                    return;
                }

                // If the process is not running, TEAMS integration, the client isn't connected
                UpdateState(new IntegrationState(false, NOT_CONNECTED));
            }
            catch (Exception)
            {
                // Eat up exception as we are going to run this thread every 10 seconds
            }
        }

        /// <summary>
        /// Repeated Stop calls do nothing while the integration is stopped.
        /// </summary>
        public void Stop()
        {
            if (!IsStarted)
            {
                return;
            }            

            Logger.Write("TEAMS Integration: Stopping integration thread");

            if (checkTeamsRunningTimer != null)
            {
                // Disabling the timer stops further ticks. A tick already in progress can still
                // finish and update the state.
                checkTeamsRunningTimer.Enabled = false;
            }

            Logger.Write("TEAMS Integration: The integration has stopped");
            IsStarted = false;
        }

        internal void NotifyPropertyChanged(string propertyName)
        {
            // The event is raised only when there is at least one subscriber, and it is raised on
            // whatever thread called this method.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
