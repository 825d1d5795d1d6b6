using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace GaldeviaOneXV3Integration.Tests
{
    /// <summary>
    /// Runs the stand-in softphone (stubs/GaldeviaSoftphone, copied to softphone/ beside the tests) under
    /// the process name "Galdevia Equinox", types commands into it and watches what it prints.
    /// </summary>
    public sealed class StandInSoftphone : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public StandInSoftphone()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "softphone");
            var startInfo = new ProcessStartInfo(Path.Combine(folder, "Galdevia Equinox"), "\"" + Path.Combine(folder, "GaldeviaSoftphone.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            process = Process.Start(startInfo);
            Task.Run(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            });

            if (!WaitForLine("listening", TimeSpan.FromSeconds(10)))
            {
                Dispose();
                throw new InvalidOperationException("The stand-in softphone did not start.");
            }
        }

        public void Type(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// Waits for a printed line that holds the text; earlier lines are passed over.
        /// </summary>
        public bool WaitForLine(string text, TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            string line;
            while (lines.TryTake(out line, Remaining(timeout, stopwatch)))
            {
                if (line.Contains(text))
                {
                    return true;
                }
            }
            return false;
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                {
                    Type("quit");
                    if (!process.WaitForExit(5000))
                    {
                        process.Kill();
                    }
                }
            }
            finally
            {
                process.Dispose();
            }
        }

        private static TimeSpan Remaining(TimeSpan timeout, Stopwatch stopwatch)
        {
            var remaining = timeout - stopwatch.Elapsed;
            return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
        }
    }
}
