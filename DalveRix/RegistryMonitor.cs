using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace DalveRix {
    /// <summary>
    /// Watches a registry key and its subkeys and raises RegChanged, on its own thread, each time a
    /// value is set or a subkey is added or deleted.
    /// </summary>
    public class RegistryMonitor : IDisposable {
        private const int KEY_QUERY_VALUE = 0x0001;
        private const int KEY_NOTIFY = 0x0010;
        private const int STANDARD_RIGHTS_READ = 0x00020000;
        private const uint INFINITE = 0xFFFFFFFF;
        private const int ERROR_SUCCESS = 0;

        private const RegChangeNotifyFilter Filter = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Value;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyExW")]
        private static extern int RegOpenKeyEx(IntPtr hKey, string subKey, uint options, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool bWatchSubtree, RegChangeNotifyFilter dwNotifyFilter,
            IntPtr hEvent, bool fAsynchronous);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "CreateEventW")]
        private static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll")]
        private static extern bool SetEvent(IntPtr hEvent);

        [DllImport("kernel32.dll")]
        private static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        private readonly IntPtr hive;
        private readonly string subKey;
        private readonly object threadLock = new object();
        private Thread thread;
        private IntPtr notifyEvent;
        private volatile bool terminate;

        public event EventHandler RegChanged;

        public RegistryMonitor(RegistryHive registryHive, string subKey) {
            // RegistryHive values are the predefined key handles (HKEY_CURRENT_USER = 0x80000001, ...),
            // sign-extended as Windows declares them.
            hive = new IntPtr((int) registryHive);
            this.subKey = subKey;
        }

        /// <summary>
        /// Opens the key and starts watching it; throws Win32Exception when the key cannot be
        /// opened. A second call while watching does nothing.
        /// </summary>
        public void Start() {
            lock (threadLock) {
                if (thread != null) {
                    return;
                }

                IntPtr key;
                int result = RegOpenKeyEx(hive, subKey, 0, STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_NOTIFY, out key);
                if (result != ERROR_SUCCESS) {
                    throw new Win32Exception(result);
                }

                terminate = false;
                notifyEvent = CreateEvent(IntPtr.Zero, false, false, null);
                thread = new Thread(() => MonitorKey(key)) { IsBackground = true, Name = "RegistryMonitor" };
                thread.Start();
            }
        }

        public void Stop() {
            lock (threadLock) {
                if (thread == null) {
                    return;
                }

                // The thread waits on the notify event only, so waking it with the flag set ends it.
                terminate = true;
                SetEvent(notifyEvent);
                thread.Join();
                thread = null;
                CloseHandle(notifyEvent);
                notifyEvent = IntPtr.Zero;
            }
        }

        public void Dispose() {
            Stop();
        }

        private void MonitorKey(IntPtr key) {
            try {
                while (!terminate) {
                    // One asynchronous notification per call: it signals the event once, so it is
                    // asked for again after each change.
                    if (RegNotifyChangeKeyValue(key, true, Filter, notifyEvent, true) != ERROR_SUCCESS) {
                        break;
                    }
                    WaitForSingleObject(notifyEvent, INFINITE);
                    if (terminate) {
                        break;
                    }
                    RegChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            finally {
                RegCloseKey(key);
            }
        }
    }
}
