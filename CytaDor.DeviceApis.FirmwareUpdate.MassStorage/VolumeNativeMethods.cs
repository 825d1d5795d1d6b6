using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CytaDor.DeviceApis.FirmwareUpdate.MassStorage
{
    /// <summary>
    /// The kernel32 calls that lead from a volume device interface to the folder it is mounted at.
    /// </summary>
    internal static class VolumeNativeMethods
    {
        private const int ERROR_MORE_DATA = 234;

        [DllImport("kernel32.dll", EntryPoint = "GetVolumeNameForVolumeMountPointW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeNameForVolumeMountPoint(string lpszVolumeMountPoint, StringBuilder lpszVolumeName, int cchBufferLength);

        [DllImport("kernel32.dll", EntryPoint = "GetVolumePathNamesForVolumeNameW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumePathNamesForVolumeName(string lpszVolumeName, [Out] char[] lpszVolumePathNames, int cchBufferLength, out int lpcchReturnLength);

        /// <summary>
        /// The first path the volume behind the device interface path is mounted at (a drive
        /// root such as "E:\"), or null when it has no volume name or is not mounted.
        /// </summary>
        public static string GetMountPoint(string volumeInterfacePath)
        {
            // A volume interface path names the volume as a mount point once it ends with a
            // backslash.
            var volumeName = new StringBuilder(50);
            if (!GetVolumeNameForVolumeMountPoint(volumeInterfacePath + "\\", volumeName, volumeName.Capacity))
            {
                return null;
            }

            var pathNames = new char[261];
            if (!GetVolumePathNamesForVolumeName(volumeName.ToString(), pathNames, pathNames.Length, out var length))
            {
                if (Marshal.GetLastWin32Error() != ERROR_MORE_DATA)
                {
                    return null;
                }

                pathNames = new char[length];
                if (!GetVolumePathNamesForVolumeName(volumeName.ToString(), pathNames, pathNames.Length, out length))
                {
                    return null;
                }
            }

            // The names come as a list of strings each ended by a NUL, the list ended by another.
            var first = new string(pathNames, 0, Array.IndexOf(pathNames, '\0'));
            return first.Length == 0 ? null : first;
        }
    }
}
