// Stand-in for the Calranex IP Communicator softphone, as far as the headset driver (021) sees it:
// it leaves the registry values its installation and its audio settings write (the Communicator
// key's AudioHeadsetDevice/AudioHandsetDevice, read by 021; the install and device bridge keys,
// read by 029), offers its "DeviceManager.HidDeviceManager" object, loads the driver's
// JalteRiaHandset (made directly, no COM) and calls IHidHandset as the softphone does. It prints
// the driver's calls back (hook, mute, redial, DTMF) and takes typed commands.
//
//   CalranexSoftphone.exe [headset audio device name]
using System;
using DalveRix;
using Microsoft.Win32;

namespace CalranexSoftphone
{
    internal static class Program
    {
        private const string CommunicatorKey = @"Software\Calranex Systems, Inc.\Communicator";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{048247AE-FAF0-4F7D-903B-841CD346E903}";
        private const string DeviceBridgeClassKey = @"SYSTEM\CurrentControlSet\Control\Class\{AAEE170C-293B-45E8-B17C-49299052AC23}";

        private static readonly object OutputLock = new object();

        private static int Main(string[] args)
        {
            WriteInstallation();
            if (args.Length > 0)
            {
                SetAudioDevice("AudioHeadsetDevice", args[0]);
            }

            var deviceManager = new HidDeviceManager(call => Print("HidDeviceManager." + call));
            DalveRix.Marshal.RegisterActiveObject(deviceManager.GetTransparentProxy(), HidDeviceManager.ProgId);

            IHidHandset handset = new JalteRiaHandset();
            handset.InitDevice();
            handset.StartDevice();
            Print("Calranex softphone running; headset audio device: " + AudioDevice("AudioHeadsetDevice"));
            Print("commands: ring | stop ringing | mute | unmute | offhook | onhook | headset <name> | handset <name> | quit");

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                line = line.Trim();
                switch (line)
                {
                    case "ring": handset.SetRingerOn(); break;
                    case "stop ringing": handset.SetRingerOff(); break;
                    case "mute": handset.SetMuteOn(); break;
                    case "unmute": handset.SetMuteOff(); break;
                    case "offhook": handset.SetDeviceOffHook(); break;
                    case "onhook": handset.SetDeviceOnHookOff(); break;
                    default:
                        if (line.StartsWith("headset ", StringComparison.Ordinal))
                        {
                            SetAudioDevice("AudioHeadsetDevice", line.Substring(8));
                        }
                        else if (line.StartsWith("handset ", StringComparison.Ordinal))
                        {
                            SetAudioDevice("AudioHandsetDevice", line.Substring(8));
                        }
                        else if (line.Length > 0)
                        {
                            Print("unknown command: " + line);
                            continue;
                        }
                        else
                        {
                            continue;
                        }
                        break;
                }
                Print("softphone: " + line);
            }

            handset.StopDevice();
            DalveRix.Marshal.RevokeActiveObject(HidDeviceManager.ProgId);
            Print("Calranex softphone stopped.");
            return 0;
        }

        /// <summary>
        /// The keys the softphone's installation leaves: its uninstall entry and its device bridge
        /// driver class.
        /// </summary>
        private static void WriteInstallation()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                key.SetValue("InstallLocation", AppDomain.CurrentDomain.BaseDirectory);
                key.Flush();
            }
            using (var key = Registry.LocalMachine.CreateSubKey(DeviceBridgeClassKey))
            {
                key.SetValue("EnumeratorName", "DeviceBridge");
                key.Flush();
            }
        }

        private static void SetAudioDevice(string valueName, string deviceName)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(CommunicatorKey))
            {
                key.SetValue(valueName, deviceName);
                key.Flush();
            }
            Print("registry: " + valueName + " = " + deviceName);
        }

        private static string AudioDevice(string valueName)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(CommunicatorKey))
            {
                return (string)key.GetValue(valueName, string.Empty);
            }
        }

        private static void Print(string text)
        {
            lock (OutputLock)
            {
                Console.WriteLine("{0:HH:mm:ss.fff} {1}", DateTime.Now, text);
            }
        }
    }
}
