/*
 * Runs the external VcpSdkCmd tool as a child process and packs its exit code, standard output and
 * standard error into a CommandResult. Each run, from any instance in this process or any process
 * using the same mutex name, is serialized through one named mutex held for the whole run. A
 * caller waits at most 10 seconds for that mutex. The async overloads move the blocking work onto
 * a thread-pool thread, which acquires the mutex, starts the process, waits up to 5 minutes for it
 * and releases the mutex. Arguments are joined into one command line using Windows quoting rules.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

    /// <summary>
    /// Executes VCP commands via VcpSdkCmd.exe.
    /// </summary>
    public class CommandExecutor
    {
        /// <summary>
        /// The Global\ prefix puts the mutex in the machine-wide namespace, so processes in other
        /// sessions contend for the same lock.
        /// </summary>
        private const string VcpSdkCmdGlobalMutexName = "Global\\CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpSdkCmd";
        private static readonly TimeSpan MutexAcquireTimeout = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan ProcessExecutionTimeout = TimeSpan.FromMinutes(5);
        /// <summary>
        /// The static initializer creates this once per process, and every CommandExecutor shares
        /// it. If both the create and the fallback open throw, the type initializer fails and the
        /// class cannot be used.
        /// </summary>
        private static readonly Mutex VcpSdkCmdGlobalMutex = CreateGlobalMutex();
        private readonly string _executablePath;

        /// <summary>
        /// Initializes a new instance of the CommandExecutor class.
        /// </summary>
        /// <param name="executablePath">Path to VcpSdkCmd.exe. Defaults to "VcpSdkCmd.exe" in system PATH.</param>
        public CommandExecutor(string executablePath = "VcpSdkCmd.exe")
        {
            _executablePath = executablePath;
        }

        private static Mutex CreateGlobalMutex()
        {
            // A global mutex coordinates access to VcpSdkCmd.exe across processes.
            var mutexSecurity = new MutexSecurity();
            // Granting the world SID Modify and Synchronize lets processes under other accounts
            // open the mutex, wait on it and release it.
            var everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            mutexSecurity.AddAccessRule(
                new MutexAccessRule(
                    everyoneSid,
                    MutexRights.Modify | MutexRights.Synchronize,
                    AccessControlType.Allow));

            try
            {
                // This creates the mutex or opens it if it already exists. If it is opened, the
                // supplied security is not applied. The out flag saying which case happened is
                // discarded, because the handle is used the same way either way.
                return new Mutex(
                    initiallyOwned: false,
                    VcpSdkCmdGlobalMutexName,
                    out _,
                    mutexSecurity);
            }
            catch (UnauthorizedAccessException)
            {
                // Fall back to opening an existing mutex if we cannot create/apply ACL.
                return Mutex.OpenExisting(
                    VcpSdkCmdGlobalMutexName,
                    MutexRights.Modify | MutexRights.Synchronize);
            }
        }

        /// <summary>
        /// Executes a VcpSdkCmd.exe command with the specified parameters.
        /// </summary>
        /// <param name="arguments">Command-line arguments to pass to VcpSdkCmd.exe.</param>
        /// <returns>Task containing the command result.</returns>
        public async Task<CommandResult> ExecuteAsync(params string[] arguments)
        {
            return await ExecuteAsync(arguments.AsEnumerable()).ConfigureAwait(false);
        }

        /// <summary>
        /// Executes a VcpSdkCmd.exe command with the specified parameters.
        /// </summary>
        /// <param name="arguments">Command-line arguments to pass to VcpSdkCmd.exe.</param>
        /// <returns>Task containing the command result.</returns>
        public async Task<CommandResult> ExecuteAsync(System.Collections.Generic.IEnumerable<string> arguments)
        {
            // The whole run stays on one thread-pool thread because a mutex is owned by the thread
            // that acquired it, and ReleaseMutex must be called from that same thread.
            return await Task.Run(() => ExecuteWithGlobalMutex(arguments)).ConfigureAwait(false);
        }

        private CommandResult ExecuteWithGlobalMutex(System.Collections.Generic.IEnumerable<string> arguments)
        {
            var hasAcquired = false;

            try
            {
                try
                {
                    // This blocks for up to 10 seconds and returns false if another holder kept
                    // the mutex the whole time.
                    hasAcquired = VcpSdkCmdGlobalMutex.WaitOne(MutexAcquireTimeout);
                }
                catch (AbandonedMutexException)
                {
                    // AbandonedMutexException means an earlier owner ended without releasing. This
                    // thread still gets ownership, so the flag is set and the finally block
                    // releases the mutex.
                    hasAcquired = true;
                }

                if (!hasAcquired)
                {
                    throw new TimeoutException(
                        $"Timed out waiting {MutexAcquireTimeout.TotalSeconds:F0} seconds for VcpSdkCmd global mutex '{VcpSdkCmdGlobalMutexName}'.");
                }

                // The Select inside string.Join runs here, after the mutex is held. Each argument
                // goes through EscapeArgument, and the results are joined with single spaces.
                var startInfo = new ProcessStartInfo
                {
                    FileName = _executablePath,
                    Arguments = string.Join(" ", arguments.Select(EscapeArgument)),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                var stdOut = new StringBuilder();
                var stdErr = new StringBuilder();

                using (var process = new Process { StartInfo = startInfo })
                {
                    process.OutputDataReceived += (sender, e) =>
                    {
                        // A null Data value marks the end of the stream and is not appended.
                        if (e.Data != null)
                        {
                            stdOut.AppendLine(e.Data);
                        }
                    };

                    process.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data != null)
                        {
                            stdErr.AppendLine(e.Data);
                        }
                    };

                    process.Start();
                    // Reading both streams asynchronously keeps the child process from blocking on
                    // a full pipe while this thread waits for it to exit.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    // The 5-minute limit is passed as 300000 milliseconds.
                    if (!process.WaitForExit((int)ProcessExecutionTimeout.TotalMilliseconds))
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch (InvalidOperationException)
                        {
                            // Process exited between timeout and kill attempt.
                            stdErr.AppendLine("Timed out process exited before termination could be requested.");
                        }
                        catch (Win32Exception ex)
                        {
                            stdErr.AppendLine($"Failed to terminate timed out process: {ex.Message}");
                        }

                        // On timeout, the result has exit code -1, the output captured so far, and
                        // StandardError set to "Command timed out after 300 seconds."
                        return new CommandResult
                        {
                            ExitCode = -1,
                            StandardOutput = stdOut.ToString(),
                            StandardError = $"Command timed out after {ProcessExecutionTimeout.TotalSeconds:F0} seconds."
                        };
                    }

                    // Ensure async stream handlers have drained before reading captured output.
                    process.WaitForExit();

                    return new CommandResult
                    {
                        ExitCode = process.ExitCode,
                        StandardOutput = stdOut.ToString(),
                        StandardError = stdErr.ToString()
                    };
                }
            }
            finally
            {
                // The mutex is released only when this call owns it, including the abandoned case;
                // calling ReleaseMutex without ownership throws.
                if (hasAcquired)
                {
                    VcpSdkCmdGlobalMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Quotes an argument so the Windows command-line parser reads it back unchanged. Null and
        /// empty both become "". Text with no whitespace and no double quote is returned as is,
        /// backslashes included.
        /// </summary>
        private static string EscapeArgument(string argument)
        {
            if (argument == null)
            {
                argument = string.Empty;
            }

            if (argument.Length == 0 || argument.Any(c => char.IsWhiteSpace(c) || c == '"'))
            {
                var builder = new StringBuilder();
                builder.Append('"');

                var slashCount = 0;
                foreach (var ch in argument)
                {
                    // Backslashes are counted rather than written right away, because how many to
                    // emit depends on the character after them.
                    if (ch == '\\')
                    {
                        slashCount++;
                        continue;
                    }

                    if (ch == '"')
                    {
                        // Before a quote, each pending backslash is doubled and one more backslash
                        // escapes the quote. So a"b becomes "a\"b", and a, backslash, quote, b
                        // becomes a followed by three backslashes, then the quote and b, all
                        // inside quotes.
                        builder.Append('\\', (slashCount * 2) + 1);
                        builder.Append('"');
                        slashCount = 0;
                        continue;
                    }

                    // Backslashes followed by any other character are literal, so they are written
                    // once each.
                    if (slashCount > 0)
                    {
                        builder.Append('\\', slashCount);
                        slashCount = 0;
                    }

                    builder.Append(ch);
                }

                if (slashCount > 0)
                {
                    // Trailing backslashes are doubled so the closing quote is not escaped. For
                    // example, C:\My Dir\ becomes "C:\My Dir\\".
                    builder.Append('\\', slashCount * 2);
                }

                builder.Append('"');
                return builder.ToString();
            }

            return argument;
        }
    }
}
