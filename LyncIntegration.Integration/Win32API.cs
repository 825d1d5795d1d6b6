using System;
using System.Runtime.InteropServices;

namespace LyncIntegration.Integration
{
    internal static class Win32API
    {
        #region Constants

        /// <summary>
        /// These values are the Win32 ShowWindow commands, passed as int to ShowWindowAsync.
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
        #endregion

        #region DLL imports
        /// <summary>
        /// Returns IntPtr.Zero when no top-level window matches. A null argument matches any class
        /// or title.
        /// </summary>
        [DllImport("User32.dll", SetLastError = false)]
        public static extern IntPtr FindWindow(
            string lpClassName,
            string lpWindowName);

        /// <summary>
        /// Posts the show request to the window's own thread and returns without waiting for it to
        /// take effect.
        /// </summary>
        [DllImport("User32.dll", SetLastError = false)]
        public static extern int ShowWindowAsync(
            IntPtr hWnd,
            int swCommand);
        #endregion

        /// <summary>
        /// cbSize must be set to the struct size (8 bytes) before the call, or the call fails and
        /// returns false.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetLastInputInfo(ref LASTINPUTINFO lastInputInfo);

        internal struct LASTINPUTINFO
        {
            [MarshalAs(UnmanagedType.U4)] public UInt32 cbSize;
            /// <summary>
            /// Tick count, in milliseconds, of the last keyboard or mouse input. It wraps about
            /// every 49.7 days, like Environment.TickCount.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)] public UInt32 dwTime;
        }

        #region user32 imports

        /// <summary>
        /// Retrieves a value that specifies either the time-out time for the screen saver or
        /// the address of a variable that receives the time-out value, depending on the
        /// value of the uiAction parameter.
        /// </summary>
        /// <param name="uAction">The system-wide parameter to query or set.</param>
        /// <param name="uParam">
        /// Depends on the system parameter being queried or set. For more information 
        /// about system-wide parameters, see the uiAction parameter. If not otherwise indicated,
        /// you must specify zero for this parameter.
        /// </param>
        /// <param name="lpvParam">
        /// Depends on the system parameter being queried or set. For more information 
        /// about system-wide parameters, see the uiAction parameter. If not otherwise
        /// indicated, you must specify NULL for this parameter.
        /// </param>
        /// <param name="flags">
        /// If the caller is setting a system-wide parameter, set this parameter to SPIF_SENDCHANGE 
        /// to broadcast the change to all top-level windows in the system. For more 
        /// information on system-wide parameters, see the uiAction parameter. If not 
        /// otherwise indicated, you <u>must</u> specify zero for this parameter.
        /// </param>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SystemParametersInfo(
            uint uAction,
            uint uParam,
            ref bool lpvParam,
            uint flags);
        #endregion
    }
}
