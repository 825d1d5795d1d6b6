/*
 * Reports the OS, the framework and the processor architecture. The architecture comes from the
 * machine-level PROCESSOR_ARCHITECTURE variable and falls back to the runtime's process
 * architecture name; IsArmProcessor matches an "arm" prefix case-insensitively, so "ARM64" gives
 * true and "AMD64" gives false.
 */
using System;
using System.Runtime.InteropServices;

namespace CydaZo.Helpers
{
    public class EnvironmentInfo : IEnvironmentInfo
    {
        public bool IsArmProcessor =>
            !string.IsNullOrEmpty(ProcessorArchitecture) &&
            ProcessorArchitecture.ToLower().StartsWith("arm");

        public string ProcessorArchitecture =>
            Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine) ??
            RuntimeInformation.ProcessArchitecture.ToString();

        public string OsDescription => RuntimeInformation.OSDescription;
        public string FrameworkDescription => RuntimeInformation.FrameworkDescription;
    }
}
