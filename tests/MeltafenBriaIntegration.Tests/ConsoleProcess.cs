using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace MeltafenBriaIntegration.Tests
{
    /// <summary>
    /// A stand-in run as a console process: its output lines are kept for WaitFor, and commands
    /// are typed on its input. Dispose types "quit" and kills it if it does not end.
    /// </summary>
    internal sealed class ConsoleProcess : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        private readonly List<string> seen = new List<string>();

        public ConsoleProcess(string fileName, string arguments, IDictionary<string, string> environment = null)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            if (environment != null)
            {
                foreach (var variable in environment)
                {
                    startInfo.EnvironmentVariables[variable.Key] = variable.Value;
                }
            }

            process = Process.Start(startInfo);
            var output = process.StandardOutput;
            new Thread(() =>
            {
                string line;
                while ((line = output.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }) { IsBackground = true }.Start();
        }

        public void Type(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// The first line from now on that contains the text; fails after the timeout.
        /// </summary>
        public string WaitFor(string text, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            string line;
            while (lines.TryTake(out line, Remaining(deadline)))
            {
                seen.Add(line);
                if (line.Contains(text))
                {
                    return line;
                }
            }

            throw new TimeoutException($"'{text}' did not appear; output was:\n{string.Join("\n", seen)}");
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

        private static TimeSpan Remaining(DateTime deadline)
        {
            var remaining = deadline - DateTime.UtcNow;
            return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
        }
    }
}
