/*
 * Declares the user32 calls used to find a window, read its title, restore or minimize it and
 * bring it to the front.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GaldeviaOneXIntegration_Part.Integration
{
    internal static class Win32API
    {
        /// <summary>
        /// The Win32 SW_ show commands that ShowWindowAsync takes.
        /// </summary>
        public enum ShWindowCommond
        {
            MINIMIZED = 2,
            RESTORED = 9
        }

        /// <summary>
        /// A zero parent searches top-level windows, and a null class or title matches any. It
        /// returns IntPtr.Zero when no window is found.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowEx")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", EntryPoint = "GetWindowText")]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, ShWindowCommond nCmdShow);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
