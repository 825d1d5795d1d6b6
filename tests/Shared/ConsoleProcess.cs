using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace CytaDor.Tests
{
    /// <summary>
    /// A stand-in run as a console process: its output lines are kept for WaitFor, and commands
    /// are typed on its input. Dispose types "quit" and kills it if it does not end.
    /// </summary>
    public class ConsoleProcess : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        private readonly List<string> seen = new List<string>();

        public ConsoleProcess(string fileName, string arguments)
        {
            process = Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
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

        /// <summary>
        /// Types a command into the process, as a person at its console would.
        /// </summary>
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
            string line;
            if (!TryWaitFor(text, timeout, out line))
            {
                throw new TimeoutException($"'{text}' did not appear; output was:\n{string.Join("\n", seen)}");
            }

            return line;
        }

        /// <summary>
        /// Whether a line from now on contains the text before the timeout; lines before it are passed over.
        /// </summary>
        public bool TryWaitFor(string text, TimeSpan timeout) => TryWaitFor(text, timeout, out _);

        public virtual void Dispose()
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

        /// <summary>
        /// For the constructors of stand-ins: waits for the line that tells the process has started,
        /// and ends the process if it does not come.
        /// </summary>
        protected void WaitUntilStarted(string text, TimeSpan timeout)
        {
            try
            {
                WaitFor(text, timeout);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        private bool TryWaitFor(string text, TimeSpan timeout, out string line)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (lines.TryTake(out line, Remaining(deadline)))
            {
                seen.Add(line);
                if (line.Contains(text))
                {
                    return true;
                }
            }

            return false;
        }

        private static TimeSpan Remaining(DateTime deadline)
        {
            var remaining = deadline - DateTime.UtcNow;
            return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
        }
    }
}
