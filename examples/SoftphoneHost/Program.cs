using System;
using System.IO;

namespace SoftphoneHost
{
    /// <summary>
    /// SoftphoneHost.exe [plugin folder]: composes the softphone integration parts found in the
    /// folder (default: "plugins" beside the exe), starts them, hands them the headsets the USB
    /// scanner reports, and stops them when Enter is pressed.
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
                    Console.WriteLine("Running. Press Enter to stop.");
                    Console.ReadLine();
                }

                host.Stop();
            }

            return 0;
        }
    }
}
