// Stand-in for Microsoft Enterprise Library Logging's static Logger (assembly
// Microsoft.Practices.EnterpriseLibrary.Logging), which is not served here. It offers the Write
// overloads the softphone parts call and writes each entry to the trace listeners and the console
// instead of the configured Enterprise Library listeners.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        private const string GeneralCategory = "General";

        private static readonly object WriteLock = new object();

        public static void Write(object message)
        {
            Write(message, GeneralCategory);
        }

        public static void Write(object message, string category)
        {
            var line = string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, category, message);
            lock (WriteLock)
            {
                Trace.WriteLine(line);
                Console.WriteLine(line);
            }
        }
    }
}
