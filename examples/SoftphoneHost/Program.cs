using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SoftphoneHost
{
    /// <summary>
    /// SoftphoneHost.exe [plugin folder]: composes the softphone integration parts found in the
    /// folder (default: "plugins" beside the exe), starts them, hands them the headsets the USB
    /// scanner reports, changes a boolean setting of a part on "set <setting name> on|off", and stops
    /// the parts when Enter is pressed on an empty line.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var pluginFolder = args.Length > 0
                ? Path.GetFullPath(args[0])
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");

            if (!Directory.Exists(pluginFolder))
            {
                Console.Error.WriteLine("Plug-in folder not found: " + pluginFolder);
                return 1;
            }

            Console.WriteLine("Plug-in folder: " + pluginFolder);
            using (var host = new PluginHost(pluginFolder, Console.Out))
            {
                host.Start();

                using (UsbHeadsetFeed.Start(host.DeviceAdded, host.DeviceRemoved, Console.Out))
                {
                    Console.WriteLine("Running. Type 'set <setting name> on|off' to change a setting; press Enter to stop.");
                    string line;
                    while (!string.IsNullOrWhiteSpace(line = Console.ReadLine()))
                    {
                        var command = Regex.Match(line, @"^\s*set\s+(.+?)\s+(on|off)\s*$");
                        if (command.Success)
                        {
                            host.ChangeSetting(command.Groups[1].Value, command.Groups[2].Value == "on");
                        }
                        else
                        {
                            Console.WriteLine("Unknown command: " + line);
                        }
                    }
                }

                host.Stop();
            }

            return 0;
        }
    }
}
