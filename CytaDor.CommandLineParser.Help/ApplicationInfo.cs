/*
 * Reads the entry assembly's version and the application domain's name, as defaults for help
 * output.
 */
using System;
using System.Reflection;

namespace CytaDor.CommandLineParser.Help
{
    internal static class ApplicationInfo
    {
        public static Version EntryAssemblyVersion => Assembly.GetEntryAssembly().GetName().Version;

        public static string Executable => AppDomain.CurrentDomain.FriendlyName;
    }
}
