/*
 * Owns a Win32 file handle opened on a device interface path and closes it on Dispose. Open calls
 * CreateFile with zero access and read/write sharing. On failure it returns null so the caller can
 * read the Win32 error; otherwise it wraps the handle. Dispose closes the handle and then sets it
 * to zero.
 */
using System;
using System.Runtime.InteropServices;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A query handle on a device interface, closed on dispose.
    /// </summary>
    public sealed class DeviceInterfaceHandle : IDisposable
    {
        private DeviceInterfaceHandle(IntPtr fileHandle)
        {
            FileHandle = fileHandle;
        }

        public IntPtr FileHandle { get; private set; }

        /// <summary>
        /// Returns null when CreateFile fails; the error is then left for
        /// Marshal.GetLastWin32Error.
        /// </summary>
        internal static DeviceInterfaceHandle Open(string devicePath)
        {
            // Zero desired access with OPEN_EXISTING opens an existing interface for queries only
            // and creates nothing. Sharing read and write lets other handles on the device stay
            // open.
            var fileHandle = NativeMethods.CreateFile(
                devicePath,
                0,
                NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE,
                IntPtr.Zero,
                NativeMethods.OPEN_EXISTING,
                0,
                IntPtr.Zero);

            // CreateFile signals failure with INVALID_HANDLE_VALUE (-1), not zero, so -1 is the
            // value tested.
            return fileHandle == NativeMethods.INVALID_HANDLE_VALUE
                ? null
                : new DeviceInterfaceHandle(fileHandle);
        }

        public void Dispose()
        {
            // Clearing the handle makes a second Dispose do nothing.
            if (FileHandle != IntPtr.Zero)
            {
                NativeMethods.CloseHandle(FileHandle);
                FileHandle = IntPtr.Zero;
            }
        }

        private static class NativeMethods
        {
            public const uint FILE_SHARE_READ = 0x00000001;
            public const uint FILE_SHARE_WRITE = 0x00000002;
            public const uint OPEN_EXISTING = 3;
            public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

            /// <summary>
            /// SetLastError keeps the failure code for Marshal.GetLastWin32Error to read after the
            /// call.
            /// </summary>
            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern IntPtr CreateFile(
                string lpFileName,
                uint dwDesiredAccess,
                uint dwShareMode,
                IntPtr lpSecurityAttributes,
                uint dwCreationDisposition,
                uint dwFlagsAndAttributes,
                IntPtr hTemplateFile);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool CloseHandle(IntPtr hObject);
        }
    }
}
