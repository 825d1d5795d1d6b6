using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32;
using SharedSoftphoneInfo;
using SoftphoneIntegrationPartInterface;

namespace CalranexJabberIntegration_Part
{
    [Export(typeof(ISoftphoneIntegrationPart))]
    public class CalranexJabberIntegration : ISoftphoneIntegrationPart, INotifyPropertyChanged
    {
        private static readonly Guid id = new Guid("57757BFE-BF64-4739-9C0C-6B8B06771C7F");
        private const string SOFTPHONE_NAME_JABBER = "Calranex Jabber";
        private const string SOFTPHONE_NAME_CUCILYNC = "Calranex UC Integration for Microsoft Lync";
        private const string INTEGRATION_MODULE_NAME = "Calranex Jabber Integration Module";
        private const string NOTCONNECTED = "Make sure {0} is running and you are logged in";
        private const string REPAIR_INSTALL = "You need to do an application repair on Fenlario Direct";

        /// <summary>
        /// Calranex Jabber always has preferred softphone id 1. Keeping this constant for backwards compatibility
        /// </summary>
        private const int GNP_SP_CALRANEX = 1;

        private readonly object sharedInfoUpdatedLock;
        private SharedSoftphoneInfoManager sharedSoftphoneInfoManager;
        /// <summary>
        /// Static, so every instance reads and writes the same name; when nothing is installed it
        /// keeps whichever name was last set, starting with the Jabber name.
        /// </summary>
        private static string installedSoftphoneName = SOFTPHONE_NAME_JABBER;
        private bool repairRequired;
        private Guid softphoneInFocus;

        private enum SoftphoneInstalled
        {
            None,
            Jabber,
            CuciLync
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CalranexJabberIntegration()
        {
            sharedInfoUpdatedLock = new object();

            SoftphoneInstalled softphoneInstalled = IsCalranexJabberInstalled();
            switch (softphoneInstalled)
            {
                case SoftphoneInstalled.CuciLync:
                    SoftphoneName = SOFTPHONE_NAME_CUCILYNC;
                    IsSoftphoneInstalled = true;
                    break;
                case SoftphoneInstalled.Jabber:
                    SoftphoneName = SOFTPHONE_NAME_JABBER;
                    IsSoftphoneInstalled = true;
                    break;
                case SoftphoneInstalled.None:
                    IsSoftphoneInstalled = false;
                    break;
            }

            // Computed once per instance; the repair state does not change until a new instance is
            // built.
            repairRequired = GetRepairRequired(softphoneInstalled);

            // Starts as not connected until Start pulls in the shared info. With no softphone
            // installed, the message names the Jabber default.
            CurrentIntegrationState = new IntegrationState(false, string.Format(NOTCONNECTED, SoftphoneName));
        }

        public void DeviceAdded(System.Collections.Generic.List<string> usbDevicePaths)
        {
        }

        public void DeviceRemoved(System.Collections.Generic.List<string> usbDevicePaths)
        {
        }

        public event ChangedHandler<Exception> ExceptionFromWorkerThread;

        public Version Version => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

        public bool IsLyncSoftphone => false;

        public bool IsSdkSoftphone => false;

        public int GnpPreferredSoftphoneId => GNP_SP_CALRANEX;

        public Guid Id => id;

        public string Name => INTEGRATION_MODULE_NAME;

        public string SoftphoneName
        {
            get { return installedSoftphoneName; }
            set { installedSoftphoneName = value; NotifyPropertyChanged("SoftphoneName"); }
        }

        public bool IsSetPresenceSupported => false;

        public bool IsStarted { get; private set; }

        public bool IsCallControlDeviceSupported => true;

        public string CallControlDevice => "*";

        public bool IsAudioInputDeviceSupported => true;

        public string AudioInputDevice => "*";

        public bool IsAudioOutputDeviceSupported => true;

        public string AudioOutputDevice => "*";

        public Guid SoftphoneInFocus
        {
            get
            {
                return softphoneInFocus;
            }

            set
            {
                softphoneInFocus = value;
                // Before Start or after Stop there is no manager; only the field is kept, and
                // SharedInfoUpdated pushes it once the softphone is connected and ready.
                if (sharedSoftphoneInfoManager != null)
                {
                    sharedSoftphoneInfoManager.IsInFocus = value == Id;
                }
            }
        }

        private IntegrationState currentIntegrationState;

        public IntegrationState CurrentIntegrationState
        {
            get
            {
                // A required repair overrides any state set elsewhere, so SharedInfoUpdated and
                // Stop cannot hide it. A fresh object is returned on each read.
                if (repairRequired)
                {
                    return new IntegrationState(false, REPAIR_INSTALL);
                }

                return currentIntegrationState;
            }

            private set { currentIntegrationState = value; NotifyPropertyChanged("CurrentIntegrationState"); }
        }

        public bool IsSoftphoneInstalled { get; private set; }

        public bool SetPresenceEnabled { get; set; }

        public void Start()
        {
            if (IsStarted)
            {
                return;
            }

            Logger.Write("CISCOJABBER Starting Calranex Jabber Integration");

            try
            {

                sharedSoftphoneInfoManager = new SharedSoftphoneInfoManager();
                sharedSoftphoneInfoManager.RegisterClient(Id);
                sharedSoftphoneInfoManager.SharedInfoUpdated += SharedInfoUpdated;

                // Applies the current shared info right away instead of waiting for the first
                // SharedInfoUpdated event.
                SharedInfoUpdated(null, null);
            }
            catch (Exception)
            {
                Logger.Write("CISCOJABBER: Unable to initialize shared softphone info");
            }

            // Set even when the setup above throws, so a second Start does nothing until Stop is
            // called.
            IsStarted = true;
        }

        public void Stop()
        {
            if (!IsStarted)
            {
                return;
            }

            Logger.Write("CISCOJABBER: Stopped");

            // Cleared before teardown so the not-connected state below is reported even if
            // disposing the manager throws.
            IsStarted = false;

            CurrentIntegrationState = new IntegrationState(false, string.Format(NOTCONNECTED, SoftphoneName));

            try
            {
                // Takes the same lock as SharedInfoUpdated, so a handler running on another thread
                // never uses the manager while it is being disposed.
                lock (sharedInfoUpdatedLock)
                {
                    if (sharedSoftphoneInfoManager != null)
                    {
                        // Unsubscribe first so no further updates arrive during unregister and
                        // dispose. Nulling the field afterwards makes any handler still waiting on
                        // the lock return early.
                        sharedSoftphoneInfoManager.SharedInfoUpdated -= SharedInfoUpdated;
                        sharedSoftphoneInfoManager.UnregisterClient();
                        sharedSoftphoneInfoManager.Dispose();
                        sharedSoftphoneInfoManager = null;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("CISCOJABBER Stop - got an exception: {0}", e.Message));
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Determines whether the Direct software needs to be repaired or not
        /// CUCI-lync 3.x or an earlier version has been replaced by Jabber.
        /// Jabber 10.6.3 which includes support for device extensions were audio and call control
        /// were supplied by direct was released as the first release of Jabber.
        /// Jabber 11 which was released after did not include support for the device extensions any more
        /// and Direct therefore cannot be used as an audio and call control device for Jabber any more.
        /// Direct must therefore be upgraded with a Jabber 11 compliant version of the CalranexJabberIntegration plugin component.
        /// When Jabber 11 is installed on a computer, which was previously running Jabber 10.6 with Direct plugin installed
        /// and Direct has not been upgraded with a Jabber 11 compatible pluginn, an issue is seen in the upgrade process.
        /// To repair this issue, we enable the CurrentIntegrationState to return a message if the Direct Software 
        /// needs to be repaired.
        /// </summary>
        private static bool GetRepairRequired(SoftphoneInstalled softphoneInstalled)
        {
            Logger.Write("CISCOJABBER GetRepairRequired()");

            // 1. Read registry settings for the Direct Calranex Jabber plugin
            string pluginLocation =
                Convert.ToString(Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Calranex Systems, Inc.\\Unified Communications\\Accessories\\GN Netcom",
                    null, null));

            if (string.IsNullOrEmpty(pluginLocation))
            {
                Logger.Write($"CISCOJABBER Check if a Direct repair is required. No plugin found.");
            }
            else
            {
                Logger.Write($"CISCOJABBER Check if a Direct repair is required. Found plugin: {pluginLocation}");
            }

            // Repair is required only for these cases: CUCILync with no plugin, Jabber major
            // version below 11 with no plugin, and Jabber 11 or later with a plugin. Anything
            // else, including no softphone, needs no repair.
            switch (softphoneInstalled)
            {
                case SoftphoneInstalled.CuciLync:
                    // 2.Check if a CUCILync softphone is installed and no Direct plugin is registered
                    // In this case, Direct needs to be repaired before the installed CUCILync softphone can be used.
                    if (string.IsNullOrEmpty(pluginLocation))
                    {
                        Logger.Write($"CISCOJABBER Check if a Direct repair is required. CUCILync installed and a Direct Jabber plugin is not registered. Repair required");
                        return true;
                    }

                    break;
                case SoftphoneInstalled.Jabber:
                    // 3. Check if Jabber 10.6 or earlier is installed and no Direct plugin is registered
                    // In this case, Direct needs to be repaired before the installed Jabber softphone can be used.
                    string jabberExecutableWithPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Calranex Systems\\Calranex Jabber\\CalranexJabber.exe";

                    System.Diagnostics.FileVersionInfo jabberVersion = null;
                    if (File.Exists(jabberExecutableWithPath))
                    {
                        jabberVersion = FileVersionInfo.GetVersionInfo(jabberExecutableWithPath);
                        Logger.Write($"CISCOJABBER Jabber executable file found: {jabberExecutableWithPath} - version: {jabberVersion.FileVersion}");
                    }
                    else
                    {
                        // Without the executable there is no version to compare, so no repair is
                        // reported.
                        break;
                    }

                    // File versions smaller than 11 is assumed to be Jabber 10.6 or earlier
                    var isJabber1106orEarlierInstalled = jabberVersion.FileMajorPart < 11;
                    if (isJabber1106orEarlierInstalled && string.IsNullOrEmpty(pluginLocation))
                    {
                        Logger.Write($"CISCOJABBER Check if a Direct repair is required. Jabber 10.6 or earlier is installed and a Direct Jabber plugin is not registered. Repair required");
                        return true;
                    }

                    // 4. Check if Jabber 11 or later is installed BUT a Direct plugin is ALSO installed
                    // This typically happens when upgrading from Jabber 10.6 to 11 and does not take
                    // effect until a Direct repair has been performed
                    if (!isJabber1106orEarlierInstalled && !string.IsNullOrEmpty(pluginLocation))
                    {
                        Logger.Write($"CISCOJABBER Check if a Direct repair is required. Jabber 11 or later is installed and a Direct Jabber plugin is registered. Repair required");
                        return true;
                    }

                    break;
                case SoftphoneInstalled.None:
                default:
                    break;
            }

            Logger.Write($"CISCOJABBER Repair is not required");
            return false;
        }

        private static SoftphoneInstalled IsCalranexJabberInstalled()
        {
            const string CUCI3X_HKCU_REG_PATH = @"Software\Calranex Systems, Inc.\Unified Communications\CALRANEX CUCILync";
            const string CUCI4X_REG_PATH = @"Software\Calranex Systems, Inc.\Unified Communications\CUCILYNC";

            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Calranex Systems\Calranex Jabber\";
                var cjabber = path + @"CalranexJabber.exe";
                // Jabber is checked first, so it wins when CUCILync is also present.
                if (File.Exists(cjabber))
                {
                    Logger.Write("CISCOJABBER Jabber found");
                    return SoftphoneInstalled.Jabber;
                }

                bool cucilyncInstalled = false;

                // Check for CUCILync 3.x in HKCU
                RegistryKey check = Registry.CurrentUser.OpenSubKey(CUCI3X_HKCU_REG_PATH, false);
                if (check != null)
                {
                    cucilyncInstalled = true;
                    check.Close();
                    check.Dispose();
                }
                else
                {
                    // Check for CUCILync 4.x in HKLM
                    check = Registry.LocalMachine.OpenSubKey(CUCI4X_REG_PATH, false);
                    if (check != null)
                    {
                        cucilyncInstalled = true;
                        check.Close();
                        check.Dispose();
                    }
                }

                if (cucilyncInstalled)
                {
                    Logger.Write("CISCOJABBER CUCILync found");
                    return SoftphoneInstalled.CuciLync;
                }

                return SoftphoneInstalled.None;
            }
            catch (Exception e)
            {
                // Any failure while probing is treated as nothing installed rather than failing
                // construction.
                Logger.Write(string.Format("CISCOJABBER IsCalranexJabberInstalled() Exception: {0}", e.Message));
            }

            return SoftphoneInstalled.None;
        }

        private void SharedInfoUpdated(object sender, EventArgs e)
        {
            lock (sharedInfoUpdatedLock)
            {
                // Stop may have torn down the manager while this call waited for the lock.
                if (sharedSoftphoneInfoManager == null)
                {
                    return;
                }

                Logger.Write(string.Format("CISCOJABBER: SharedInfoUpdated - RefCount = {0}, IsSoftphoneConnected = {1}, IsSoftphoneReady = {2}",
                    sharedSoftphoneInfoManager.ReferenceCount, sharedSoftphoneInfoManager.IsSoftphoneConnected, sharedSoftphoneInfoManager.IsSoftphoneReady));

                // The count includes this client's own registration, so above 1 means at least one
                // other integration is registered. The softphone must also be connected.
                if (sharedSoftphoneInfoManager.ReferenceCount > 1 && sharedSoftphoneInfoManager.IsSoftphoneConnected)
                {
                    // At least one integration besides this one is running and a softphone is connected
                    CurrentIntegrationState = new IntegrationState(sharedSoftphoneInfoManager.IsSoftphoneReady,
                        sharedSoftphoneInfoManager.IsSoftphoneReady ? string.Empty : string.Format(NOTCONNECTED, SoftphoneName));

                    // Guid.Empty means no softphone is in focus, so the shared focus flag is left
                    // unchanged.
                    if (CurrentIntegrationState.Connected && SoftphoneInFocus != Guid.Empty)
                    {
                        // Only consider focus changes when the softphone is ready and a softphone is in focus
                        bool isInFocus = SoftphoneInFocus == Id;
                        // The flag is written only when it differs, avoiding redundant writes to
                        // the shared info.
                        if (sharedSoftphoneInfoManager.IsInFocus != isInFocus)
                        {
                            sharedSoftphoneInfoManager.IsInFocus = isInFocus;
                        }
                    }
                }
                else
                {
                    CurrentIntegrationState = new IntegrationState(false, string.Format(NOTCONNECTED, SoftphoneName));
                }
            }
        }
    }
}
