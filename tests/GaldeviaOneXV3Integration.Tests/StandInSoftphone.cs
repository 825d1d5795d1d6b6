using System;
using System.IO;
using CytaDor.Tests;

namespace GaldeviaOneXV3Integration.Tests
{
    /// <summary>
    /// Runs the stand-in softphone (stubs/GaldeviaSoftphone, copied to softphone/ beside the tests) under
    /// the process name "Galdevia Equinox", types commands into it and watches what it prints.
    /// </summary>
    public sealed class StandInSoftphone : ConsoleProcess
    {
        private static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "softphone");

        public StandInSoftphone()
            : base(Path.Combine(Folder, "Galdevia Equinox"), "\"" + Path.Combine(Folder, "GaldeviaSoftphone.exe") + "\"")
        {
            WaitUntilStarted("listening", TimeSpan.FromSeconds(10));
        }
    }
}
