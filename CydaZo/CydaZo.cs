/*
 * Entry point of the command-line tool. Main first takes a single-instance lock, then registers
 * the commands with firmware update as the default, and runs the command the arguments select. The
 * resulting ExitCode becomes the process exit code. Argument errors and any other exceptions are
 * caught and turned into exit codes plus console messages. Every return from Main goes through
 * Exit, which releases the lock before returning the code. SingleInstanceGuard holds that lock as
 * two named mutexes and, under Mono, a locked temp file, taken in that order.
 */
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.Help;
using CytaDor.DeviceApis.FirmwareUpdate;
using CydaZo.Commands;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace CydaZo
{
    public static class Program
    {
        /// <summary>
        /// Set only when TryAcquire succeeds. Cleanup disposes it and clears it, so a second
        /// Cleanup does nothing.
        /// </summary>
        private static SingleInstanceGuard appMutex;

        public static async Task<int> Main(string[] args)
        {
            // Created before the try so the catch handlers can ask which command ran last.
            var commandFactory = new CommandFactory();
            try
            {

                // When another instance holds the lock, appMutex stays null and Exit has nothing
                // to release.
                if (!SingleInstanceGuard.TryAcquire(out appMutex))
                {
                    await Console.Error.WriteLineAsync("An instance of the application is already running");
                    ConsoleProgressMonitor.Failed();
                    return Exit(ExitCode.AlreadyRunning);
                }
                else
                {
                    // InvokeAsync parses args, runs the selected command and yields its ExitCode.
                    // The help command carries these usage examples.
                    return Exit(await new CommandLine<ExitCode>(commandFactory)
                    .AddDefaultCommand<FirmwareUpdateCommand>()
                    .AddCommand<ListAttachedDevicesCommand>()
                    .AddCommand<ListDevicesCommand>()
                    .AddCommand<MatchDevicesCommand>()
                    .AddCommand<FirmwareStatusCheckCommand>()
                    .AddCommand<FirmwareVersionCommand>()
                    .AddCommand<DeviceInfoCommand>()
                    .AddCommand<SaveFirmwareUpdateInfoCommand>()
                    .AddCommand<ClearDeviceFirmwareUpdateInfoCommand>()
                    .AddCommand<CheckPreconditionsCommand>()
                    .AddVersionCommand()
                    .AddHelpCommand(new HelpInfo("CydaZo")
                    {
                        Examples =
                            {
                                new Example("-p 1113 -f Fenlario_Engage_75_1.8.4.zip -alltargets -region 7 -tuneregion 1 -l", "firmware update with language pack / region selection"),
                                new Example("-p 245D -f Fenlario_Link_370-v1.18.0-vector.zip -l", "firmware update without language / region selection"),
                                new Example("-p 245D -f Fenlario_Link_370-v1.16.0-vector.zip -d -l", "firmware update with downgrade option"),
                                new Example("-p 245D -f Fenlario_Evolve_75-v2.0.0-default-vector.zip -x DeviceInfo.xml -l", "firmware update with injected DeviceInfo.xml"),
                                new Example("-p 093B -f Fenlario_SUPREME_4-29.zip -lang 0409 -l", "firmware update with language selection"),
                                new Example("-dfupid 0976 -f Fenlario_Link_370-v1.18.0-vector.zip -nosnupdate -l", "firmware update with DFU PID option and no serial number update"),
                                new Example("-p 2467 -f Fenlario_Evolve_75-v2.0.0-default-vector.zip -esn 123456789ABC -l", "firmware update with device selection based on serial number"),
                                new Example("-p 2465 -f Fenlario_Evolve_75-v2.0.0-default-vector.zip -esn 123456789ABC -l", "OTA firmware update via dongle. Provide PID and serial number of the headset"),
                                new Example("-instanceid \"USB\\VID_0B0E&PID_4001\\00003D733C6F0F\" -f Fenlario_Engage_50_2.4.0.zip -l -logname Fenlario_Engage_50_2.4.0_log.txt", "firmware update with device selection based on USB device instance id")
                            },

                        Footer = ""
                    }).InvokeAsync(args));

                }
            }
            catch (MissingParameterException e)
            {
                // Missing, invalid, conflicting and unknown arguments all print a message plus a
                // hint to use -h. Only missing arguments get their own exit code; the others give
                // InvalidArguments.
                return ExitWithInvalidInput(ExitCode.MissingArguments, $"One or more required arguments are missing: {e.Message}", commandFactory);
            }
            catch (InvalidArgumentException e)
            {
                return ExitWithInvalidInput(ExitCode.InvalidArguments, $"Invalid argument '{e.ArgumentValue}' to the parameter -{e.UsedSwitch}: {e.Message}", commandFactory);
            }
            catch (ConflictingArgumentsException e)
            {
                return ExitWithInvalidInput(ExitCode.InvalidArguments, e.Message, commandFactory);
            }
            catch (UnknownArgumentException e)
            {
                return ExitWithInvalidInput(ExitCode.InvalidArguments, $"The following arguments could not understood: {string.Join(", ", e.UnknownArguments)}", commandFactory);
            }
            catch (Exception ex)
            {
                // Anything else, including failures inside a command, is mapped to an exit code by
                // exception type.
                return ExitWithException(ex, commandFactory);
            }
        }

        private static int ExitWithInvalidInput(ExitCode exitCode, string errorMessage, CommandFactory commandFactory)
        {
            // Exit this way, so we can print proper error messages
            Console.Error.WriteLine(errorMessage);
            // This hint goes to standard output, while the error message itself went to standard
            // error.
            Console.WriteLine("Run the updater with the -h switch to show information about command line parameters.");
            if(commandFactory.LastCommandType == typeof(FirmwareUpdateCommand))
            {
                //If the user called CommandLine where it failed, we need to print failed to finish the progress
                ConsoleProgressMonitor.Failed();
            }
            return Exit(exitCode);
        }

        private static int ExitWithException(Exception ex, CommandFactory commandFactory)
        {
            // A PreconditionNotSatisfiedException is not written out. Other exceptions are printed
            // through ToString, which includes the stack trace.
            if (!(ex is PreconditionNotSatisfiedException))
            {
                Console.Error.WriteLine($"{ex}");
            }
            var exitCode = ExitCodeExceptionMapping.GetExitCode(ex);
            if (commandFactory.LastCommandType == typeof(FirmwareUpdateCommand))
            {
                //If the user called CommandLine where it failed, we need to print failed to finish the progress
                ConsoleProgressMonitor.Failed();
            }
            else if (exitCode == ExitCode.UnknownError)
            {
                // Because of the else, this generic line is printed only for commands other than
                // firmware update.
                Console.Error.WriteLine("An unknown error occurred");
            }
            return Exit(exitCode);
        }

        /// <summary>
        /// Swallows any failure from releasing the lock, so Exit still returns the exit code.
        /// </summary>
        private static void Cleanup()
        {
            try
            {
                appMutex?.Dispose();
                appMutex = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The enum value itself becomes the process exit code.
        /// </summary>
        public static int Exit(ExitCode exitCode)
        {
            Cleanup();
            return (int)exitCode;
        }
    }

    /// <summary>
    /// Owns every lock that marks this process as the running instance. TryAcquire hands out a
    /// guard only when all of those locks were taken.
    /// </summary>
    internal sealed class SingleInstanceGuard : IDisposable
    {
        /// <summary>
        /// The Global\ prefix puts the mutex in the machine-wide namespace shared by all sessions,
        /// while the unprefixed name lives in the caller's session. Both mutexes must be free for
        /// this instance to start.
        /// </summary>
        private const string LegacyMutexName = "CydaZoMutex";
        private const string GlobalMutexName = @"Global\CydaZoMutex";

        private System.Threading.Mutex globalMutex;
        private System.Threading.Mutex legacyMutex;
        /// <summary>
        /// Records whether this process holds each mutex, because only a held mutex may be
        /// released.
        /// </summary>
        private bool ownsGlobalMutex;
        private bool ownsLegacyMutex;
        private System.IO.FileStream instanceLockFile;
        private bool disposed;

        private SingleInstanceGuard() { }

        /// <summary>
        /// Takes the global mutex, then the session mutex, then the Mono file lock. If any step
        /// fails, the partly filled guard is disposed, which releases what was already taken, and
        /// the method returns false with a null guard. An exception triggers the same cleanup and
        /// is rethrown.
        /// </summary>
        public static bool TryAcquire(out SingleInstanceGuard guard)
        {
            guard = new SingleInstanceGuard();

            try
            {
                // The out arguments are the guard's own fields, so each partial acquisition is
                // recorded on the guard and Dispose can undo it.
                if (!TryCreateAndAcquireMutex(GlobalMutexName, out guard.globalMutex, out guard.ownsGlobalMutex))
                {
                    guard.Dispose();
                    guard = null;
                    return false;
                }

                if (!TryCreateAndAcquireMutex(LegacyMutexName, out guard.legacyMutex, out guard.ownsLegacyMutex))
                {
                    guard.Dispose();
                    guard = null;
                    return false;
                }

                // Mono keeps named mutexes inside one process; there a lock on a file in the temp
                // folder tells a second process that an instance runs, as the global name does on
                // Windows.
                if (Type.GetType("Mono.Runtime") != null && !TryLockInstanceFile(out guard.instanceLockFile))
                {
                    guard.Dispose();
                    guard = null;
                    return false;
                }

                return true;
            }
            catch
            {
                guard.Dispose();
                guard = null;
                throw;
            }
        }

        /// <summary>
        /// Returns true only when this process now owns the mutex. A mutex it is not allowed to
        /// open counts as held by another instance.
        /// </summary>
        private static bool TryCreateAndAcquireMutex(string mutexName, out System.Threading.Mutex mutex, out bool ownsMutex)
        {
            mutex = null;
            ownsMutex = false;

            try
            {
                // Created unowned, with an access rule for all users so processes of other users
                // can open the same name. Ownership is taken separately below.
                mutex = new System.Threading.Mutex(false, mutexName, out _, CreateMutexSecurity());
            }
            catch (UnauthorizedAccessException)
            {
                // If an existing mutex with the global name was created under a higher integrity level
                // (for example elevated over a standard-user launch context), creation may fail with access denied.
                return false;
            }

            try
            {
                // A timeout of 0 tests without waiting; false means another process holds the
                // mutex.
                ownsMutex = mutex.WaitOne(0, false);
                return ownsMutex;
            }
            catch (System.Threading.AbandonedMutexException)
            {
                ownsMutex = true;
                return true;
            }
            catch
            {
                // Any other failure disposes the handle before rethrowing, so this call leaves no
                // open handle behind.
                mutex.Dispose();
                mutex = null;
                throw;
            }
        }

        /// <summary>
        /// Opens or creates a fixed lock file in the temp folder with read-write sharing, so a
        /// second process can open it, then locks its first byte. While another process holds that
        /// byte, Lock throws IOException; the handle is then closed and false is returned.
        /// </summary>
        private static bool TryLockInstanceFile(out System.IO.FileStream file)
        {
            file = new System.IO.FileStream(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CydaZoMutex.lock"),
                System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
            try
            {
                file.Lock(0, 1);
                return true;
            }
            catch (System.IO.IOException)
            {
                file.Dispose();
                file = null;
                return false;
            }
        }

        private static System.Security.AccessControl.MutexSecurity CreateMutexSecurity()
        {
            // The world SID stands for all users.
            var sid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
            var rule = new System.Security.AccessControl.MutexAccessRule(sid, System.Security.AccessControl.MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
            var security = new System.Security.AccessControl.MutexSecurity();
            security.AddAccessRule(rule);
            return security;
        }

        public void Dispose()
        {
            // Later calls return at once, so the locks are released only once.
            if (disposed)
            {
                return;
            }

            disposed = true;

            // Released in the reverse order of acquisition; closing the file releases its lock.
            instanceLockFile?.Dispose();
            instanceLockFile = null;
            ReleaseAndDisposeMutex(ref legacyMutex, ref ownsLegacyMutex);
            ReleaseAndDisposeMutex(ref globalMutex, ref ownsGlobalMutex);
        }

        /// <summary>
        /// Releases the mutex only if it is owned, because ReleaseMutex on an unowned mutex throws.
        /// The finally block disposes and clears the handle even if the release fails.
        /// </summary>
        private static void ReleaseAndDisposeMutex(ref System.Threading.Mutex mutex, ref bool ownsMutex)
        {
            if (mutex == null)
            {
                return;
            }

            try
            {
                if (ownsMutex)
                {
                    mutex.ReleaseMutex();
                    ownsMutex = false;
                }
            }
            finally
            {
                mutex.Dispose();
                mutex = null;
            }
        }
    }
}
