/*
 * Reads the AssemblyFileVersionAttribute of the assembly that contains this class.
 * BuildVectorValidator parses the result into a Version and compares it with the minimum version a
 * firmware file requires.
 */
using System;
using System.Reflection;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public static class FirmwareUpdaterInfo
    {
        public static string Version
        {
            get
            {
                var attribute = (AssemblyFileVersionAttribute)
                    Attribute.GetCustomAttribute(
                        Assembly.GetExecutingAssembly(),
                        typeof(AssemblyFileVersionAttribute), false);
                return attribute.Version;
            }
        }
    }
}
