/*
 * Declares P/Invoke bindings to user32 for finding a window, reading its caption, showing it and
 * bringing it to the foreground.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GaldeviaOneXV3Integration
{

    internal static class Win32API
    {
        /// <summary>
        /// The values match the Win32 SW_ show commands; cast them to int when passing them to
        /// ShowWindowAsync, which takes the command as an int.
        /// </summary>
        public enum ShowWindowConstants
        {
            SW_HIDE = 0,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11
        }
        [DllImport("user32.dll", EntryPoint = "FindWindowEx")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("User32.dll", EntryPoint = "ShowWindowAsync")]
        public static extern int ShowWindowAsync(IntPtr hWnd, int swCommand);

        [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern int SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Copies the caption into windowCaption, bounded by nMaxCount, so the StringBuilder needs
        /// at least that capacity; returns the copied length.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowText")]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder windowCaption, int nMaxCount);
    }
}
