/*
 * Plugs the softphone integration into the host through MEF. It reports whether the softphone is
 * installed and connected, passes headset attach and detach to a hidden form on its own UI thread,
 * and exposes one setting, Intelligent Call Transfer. Start creates that form on a task thread
 * that runs its message loop, and waits up to 10 seconds for it; Stop closes the form and ends
 * that loop. Device calls and Stop reach the form through Invoke, so they run on the form's
 * thread. Presence and settings values are passed on to CallManager.Instance.
 */
using ValmeRen;
using LyncIntegration.Integration;
using Microsoft.Lync.Model;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32;
using SoftphoneAddRemoveExFeatureInterface;
using SoftphoneIntegrationPartInterface;
using SoftphoneSettingsInterface;
using SoftphoneSettingsInterface.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LyncIntegration
{
    /// <summary>
    /// Export lets MEF composition discover this class as an ISoftphoneIntegrationPart.
    /// </summary>
    [Export(typeof(ISoftphoneIntegrationPart))]
    public class LyncIntegration :  ISoftphoneIntegrationPart, INotifyPropertyChanged, ISoftphoneSettings, ISoftphoneAddRemoveExFeatureInterface
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public const string SOFTPHONE_NAME = "Microsoft Skype for Business";
        private const string INTEGRATION_MODULE_NAME = "Microsoft Skype for Business Integration Module";

        private const int GNP_SP_MS_OC = 0;

        /// <summary>
        /// settingGuid is compared in ChangeSetting; both ids are sent out with Settings.
        /// </summary>
        private Guid settingGuid = new Guid("{8433EDDF-88EC-4AC3-B990-531BC8F099B7}");
        private Guid settingGroupGuid = new Guid("{972468A8-D767-4B95-A218-A14F88E11FC3}");

        /// <summary>
        /// Compared with SoftphoneInFocus to decide whether this integration has focus.
        /// </summary>
        private static readonly Guid id = new Guid("FDA6BBD2-C3B8-4C74-9EF4-77176EBE6B26");

        private Integration.MainForm mainForm;

        private bool isInFocus;
        /// <summary>
        /// Guid.Empty until the host sets it, so the part starts out of focus.
        /// </summary>
        private Guid softphoneInFocus;
 
        public LyncIntegration()
        {
            softphoneInFocus = Guid.Empty;
            // Setting the data folder here fixes CallManager's settings file name before anything
            // reads IntelligentCallTransfer.
            DataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Fenlario\Direct");
            CurrentIntegrationState = new IntegrationState(false, string.Format("Make sure {0} is running and you are logged in", SOFTPHONE_NAME));
            // Checked once at construction; the registry is not read again.
            IsSoftphoneInstalled = IsLyncInstalled();
        }

        internal void UpdateState(IntegrationState state)
        {
            // Skips the event when Equals reports the same state, so listeners hear only real
            // changes.
            if (CurrentIntegrationState.Equals(state)) return;

            CurrentIntegrationState = state;
            NotifyPropertyChanged("CurrentIntegrationState");
        }

        public void DeviceAdded(CytaDor.DeviceApis.UsbDeviceInformation.UsbHidDeviceInfo deviceinfo)
        {
            // Invoke waits until the action has run on the form's thread; exceptions from the form
            // are logged there and do not reach the caller.
            mainForm.Invoke(new Action(() =>
            {
                try
                {
                    mainForm.DevicesAdded(deviceinfo);
                }
                catch (Exception ex)
                {
                    Logger.Write("LYNC DeviceAdded Exception: " + ex.Message);
                }
            }));
        }

        public void DeviceRemoved(CytaDor.DeviceApis.UsbDeviceInformation.UsbHidDeviceInfo deviceinfo)
        {
            mainForm.Invoke(new Action(() =>
            {
                try
                {
                    mainForm.DevicesRemoved(deviceinfo);
                }
                catch (Exception ex)
                {
                    Logger.Write("LYNC DeviceRemoved Exception: " + ex.Message);
                }
            }));
        }

        /// <summary>
        /// The host hands the same headset to the UsbHidDeviceInfo overloads above, which open and
        /// close it; its paths alone open nothing, so here they are only logged.
        /// </summary>
        public void DeviceAdded(List<string> usbDevicePaths)
        {
            Logger.Write("LYNC DeviceAdded: " + string.Join(", ", usbDevicePaths));
        }

        public void DeviceRemoved(List<string> usbDevicePaths)
        {
            Logger.Write("LYNC DeviceRemoved: " + string.Join(", ", usbDevicePaths));
        }

        public event ChangedHandler<Exception> ExceptionFromWorkerThread;

        public Version Version
        {
            // Version of the assembly this code is in.
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public bool IsLyncSoftphone
        {
            get { return true; }
        }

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
            get
            {
                return id;
            }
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
                // Stored so Start can pass it to a form created later; an existing form is updated
                // at once.
                isInFocus = Id.Equals(softphoneInFocus);

                if (isInFocus)
                {
                    Logger.Write("LYNC is in focus");
                }

                if (mainForm != null)
                {
                    mainForm.IsInFocus = isInFocus;
                }
            }
        }

        public IntegrationState CurrentIntegrationState { get; private set; }

        public bool IsSoftphoneInstalled { get; private set; }

        /// <summary>
        /// Checks five registry keys in order and returns true at the first one that exists; any
        /// exception during the search yields false. The using blocks dispose each key, so the
        /// Close calls release them early.
        /// </summary>
        private static bool IsLyncInstalled()
        {
            try
            {
                using (RegistryKey x86LyncKey2010 = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Communicator"))
                {
                    if (x86LyncKey2010 != null)
                    {
                        Logger.Write("LYNC 2010 is installed");

                        x86LyncKey2010.Close();
                        return true;
                    }
                }

                using (RegistryKey x64LyncKey2010 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Communicator"))
                {
                    if (x64LyncKey2010 != null)
                    {
                        Logger.Write("LYNC 2010 is installed");

                        x64LyncKey2010.Close();
                        return true;
                    }
                }

                using (RegistryKey x64LyncKey2013 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Office\15.0\Lync"))
                {
                    if (x64LyncKey2013 != null)
                    {
                        Logger.Write("LYNC 2013 is installed");

                        x64LyncKey2013.Close();
                        return true;
                    }
                }

                using (RegistryKey LyncKeyAppPath = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\Lync.exe"))
                {
                    if (LyncKeyAppPath != null)
                    {
                        Logger.Write("LYNC is installed");

                        LyncKeyAppPath.Close();
                        return true;
                    }
                }

                // The last check is per user; the other four are machine wide.
                using (RegistryKey LyncKeyAppPath = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\Lync.exe"))
                {
                    if (LyncKeyAppPath != null)
                    {
                        Logger.Write("LYNC is installed");

                        LyncKeyAppPath.Close();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("LYNC Integration: IsLyncInstalled() Exception: {0}", ex.Message));
                return false;
            }

            Logger.Write("LYNC is NOT installed");
            return false;
        }
        private bool isSetPresenceEnabled;
        public bool SetPresenceEnabled
        {
            get { return isSetPresenceEnabled; }

            set
            {
                isSetPresenceEnabled = value;
                // Each set is copied into CallManager, whose presence and busylight logic reads
                // its own copy.
                CallManager.Instance.SetPresenceEnabled = isSetPresenceEnabled;
            }
        }

        public void Start()
        {
            // Otherwise the form and its message loop live on a task thread, and this method waits
            // for that thread to signal.
            if (IsStarted) return;

            Logger.Write("LYNC Starting Lync Integration thread");

            AutoResetEvent lyncInterfaceStartedEvent = new AutoResetEvent(false);

            Task.Factory.StartNew(() =>
            {
                // UpdateState is handed to the form as its callback for reporting connection
                // state.
                mainForm = new Integration.MainForm(UpdateState);

                // Signalled right after construction and before ConnectToSoftphone, so Start does
                // not wait for the connection. IsStarted is set first, so a fault continuation
                // always clears it after.
                IsStarted = true;
                lyncInterfaceStartedEvent.Set();

                mainForm.IsInFocus = isInFocus;
                mainForm.ConnectToSoftphone();

                // The form must exist to carry Invoke and a message loop, but it is moved
                // off-screen and made transparent so it is not seen.
                HideForm(mainForm);

                // Blocks the task thread until Application.ExitThread in Stop ends the loop.
                Application.Run(mainForm);
            })
            .ContinueWith(o =>
            {
                // Runs only if the task faults; a normal exit through Stop leaves this
                // continuation cancelled. The state goes back to not connected, and IsStarted is
                // cleared so Start can run again.
                UpdateState(new IntegrationState(false, string.Format("Make sure {0} is running and you are logged in", SoftphoneName)));

                IsStarted = false;

                if (o.Exception != null)
                {
                    // The task's AggregateException wraps the thrown exception, so InnerException
                    // carries the original message.
                    Logger.Write("LYNC task exception: " + o.Exception.InnerException.Message);
                    if (ExceptionFromWorkerThread != null)
                    {
                        ExceptionFromWorkerThread(this, o.Exception.InnerException);
                    }
                }
            }, TaskContinuationOptions.OnlyOnFaulted);

            // Returns after at most 10000 ms, once the form has signalled.
            if (!lyncInterfaceStartedEvent.WaitOne(10000))
            {
                // On timeout Start returns without error, and IsStarted stays false unless the
                // task sets it later.
                Logger.Write("LYNC integration did not start");
                return;
            }

            Logger.Write("LYNC integration is now started");
        }

        private static void HideForm(Integration.MainForm form)
        {
            // Off-screen at (-100000, -100000), zero opacity, 1 by 1 pixels, tool-window border
            // and no taskbar entry.
            form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(-100000, -100000);
            form.Opacity = 0;
            form.Size = new Size(1, 1);
        }

        public void Stop()
        {
            if (!IsStarted) return;

            Logger.Write("LYNC Integration: Stopping integration thread");

            // Invoke runs the close on the form's thread and waits for it; ExitThread then ends
            // Application.Run, so the task completes without faulting.
            mainForm.Invoke(new Action(() =>
            {
                Logger.Write("LYNC Integration: Calling StopAndClose");
                mainForm.StopAndClose();
                mainForm = null;

                Logger.Write("LYNC Integration: StopAndClose was called");
                Application.ExitThread();
            }));

            Logger.Write("LYNC Integration: The integration thread has stopped");

            IsStarted = false;
        }

        internal void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Methods from ISoftphonSettings
        public string DataFolderPath
        {
            set
            {
                // With data folder D, the settings file becomes D\ followed by
                // INTEGRATION_MODULE_NAME and .xml.
                CallManager.Instance.SettingsFileName = string.Format(@"{0}\{1}.xml", value, INTEGRATION_MODULE_NAME);
            }
        }

        private const string settingName = "Intelligent Call Transfer";
        private const string settingHelp = "To transfer Skype for Business calls to your smartphone, remove the 3.5mm jack of your Fenlario Evolve headset from the control unit of the Fenlario Evolve Link and connect it to your smartphone.";

        public ReadOnlyCollection<SettingsGroup> Settings
        {
            get
            {
                // Built fresh on each read, using CallManager's current IntelligentCallTransfer
                // value, which is loaded from the file on first use.
                BoolSettingValue settingValue = new BoolSettingValue(CallManager.Instance.IntelligentCallTransfer);

                Setting setting = new Setting(settingGuid, settingName, settingHelp, true, isDisableable: false, supportsAutoMode: false, settingValue: settingValue);

                SettingsGroup settingsGroup = new SettingsGroup(settingGroupGuid, SOFTPHONE_NAME, SOFTPHONE_NAME, true, new List<Setting>() { setting });

                return new ReadOnlyCollection<SettingsGroup>(new List<SettingsGroup>() { settingsGroup });
            }
        }

        public void ChangeSetting(Guid settingId, IBaseSettingValue newValue)
        {
            // Ids other than settingGuid are ignored. A value that is not a BoolSettingValue
            // changes nothing but still raises PropertyChanged for Settings.
            if (settingId == settingGuid)
            {
                BoolSettingValue boolValue = newValue as BoolSettingValue;

                if (boolValue != null)
                {
                    Logger.Write(String.Format("LYNC Integration: New {0} value = {1}", settingName, boolValue.Value));
                    // CallManager writes the new value to the settings file at once.
                    CallManager.Instance.IntelligentCallTransfer = boolValue.Value;
                }

                NotifyPropertyChanged("Settings");
            }
        }
        // ISoftphonSettings end

        public void Invoke(Guid id)
        {
            // Empty implementation...
        }
    }
}
