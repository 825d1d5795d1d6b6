using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using AppSettings = global::CydaZo.Configuration.AppSettings;
using Program = global::CydaZo.Program;

namespace CytaDor.Tests.CydaZo
{
    /// <summary>
    /// Runs CydaZo's Program.Main in this process as `mono CydaZo.exe args` would, and gives its
    /// exit code and console output. The per-user data (added update info, default log) goes to a
    /// folder of the test run, not to the user's own.
    /// </summary>
    internal static class CydaZoRun
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "cydazo-" + Guid.NewGuid().ToString("N").Substring(0, 12));

        static CydaZoRun()
        {
            Directory.CreateDirectory(Folder);
            var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
            // AppSettings reads LocalApplicationData once.
            GC.KeepAlive(AppSettings.UserDataPath);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
        }

        public static Result Main(params string[] args)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            var (previousOut, previousError) = (Console.Out, Console.Error);
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                // On a thread of its own, as in a process of its own: Main takes the instance
                // mutexes on the thread that starts it and ends on another after its awaits, so
                // they go (abandoned) with the thread, as with the process.
                var exitCode = 0;
                var thread = new Thread(() => exitCode = Program.Main(args).GetAwaiter().GetResult());
                thread.Start();
                thread.Join();
                return new Result(exitCode, output.ToString(), error.ToString());
            }
            finally
            {
                Console.SetOut(previousOut);
                Console.SetError(previousError);
            }
        }

        /// <summary>
        /// Runs CydaZo.exe as its own process under Mono.
        /// </summary>
        public static Result Process(params string[] args) => Process(Timeout.InfiniteTimeSpan, args);

        /// <summary>
        /// As Process, but a run that has not ended within the timeout is killed and gives exit
        /// code -1.
        /// </summary>
        public static Result Process(TimeSpan timeout, params string[] args)
        {
            var exe = typeof(Program).Assembly.Location;
            var startInfo = new ProcessStartInfo("mono", $"\"{exe}\" {string.Join(" ", args)}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = System.Diagnostics.Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit((int)timeout.TotalMilliseconds))
                {
                    process.Kill();
                    process.WaitForExit();
                    return new Result(-1, output.Result, error.Result + $"(killed: no end within {timeout})");
                }

                process.WaitForExit();
                return new Result(process.ExitCode, output.Result, error.Result);
            }
        }

        /// <summary>
        /// A firmware package in 051's build vector format: info.xml and upgrade.zip (the GnpFile
        /// image, whose manifest names the version that the simulated headset installs), plus
        /// language/region packs when asked.
        /// </summary>
        public static string Package(string version, string pids = "0x4001 0x4002", bool languagePacks = false)
        {
            var zip = Path.Combine(Folder, $"pkg-{Guid.NewGuid():N}.zip");
            var files = new StringBuilder(
                $"<file name=\"upgrade.zip\"><content>firmware</content><target>base</target><version>{version}</version><updateOrder>1</updateOrder></file>");
            if (languagePacks)
            {
                files.Append("<file name=\"lang/de.bin\"><content>langpack</content><target>headset</target><version>1.0</version><language id=\"0x0407\">Deutsch</language></file>");
                files.Append("<file name=\"lang/r1.bin\"><content>langpack</content><target>base</target><version>1.0</version><regionId>1</regionId></file>");
            }

            var usbPids = string.Concat(pids.Split(' ').Select(p => $"<usbPid>{p}</usbPid>"));
            var source = Directory.CreateDirectory(zip + ".d").FullName;
            File.WriteAllText(Path.Combine(source, "info.xml"),
                $"<?xml version=\"1.0\" encoding=\"utf-8\"?><buildVector productName=\"Fenlario Engage 50\" releaseDate=\"2024-06-01\" version=\"{version}\" valuePack=\"0\" servicePack=\"0\">" +
                $"<targetUsbPids>{usbPids}</targetUsbPids><files>{files}</files></buildVector>");
            var image = Directory.CreateDirectory(Path.Combine(source, "image")).FullName;
            File.WriteAllText(Path.Combine(image, "manifest.txt"), $"version={version}\n");
            var random = new byte[8000];
            new Random(1).NextBytes(random);
            File.WriteAllBytes(Path.Combine(image, "image.bin"), random);
            ZipFile.CreateFromDirectory(image, Path.Combine(source, "upgrade.zip"), CompressionLevel.NoCompression, false);
            Directory.Delete(image, true);
            if (languagePacks)
            {
                Directory.CreateDirectory(Path.Combine(source, "lang"));
                File.WriteAllBytes(Path.Combine(source, "lang", "de.bin"), new byte[] { 0xDE });
                File.WriteAllBytes(Path.Combine(source, "lang", "r1.bin"), new byte[] { 0x01 });
            }

            ZipFile.CreateFromDirectory(source, zip);
            Directory.Delete(source, true);
            return zip;
        }

        public static string WriteFile(string name, string content)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        internal sealed class Result
        {
            public Result(int exitCode, string output, string error)
            {
                ExitCode = exitCode;
                Output = output;
                Error = error;
            }

            public int ExitCode { get; }
            public string Output { get; }
            public string Error { get; }

            public override string ToString() => $"exit {ExitCode}\n{Output}\n{Error}";
        }
    }
}
