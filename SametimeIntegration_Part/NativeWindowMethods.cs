/*
 * Declares P/Invoke bindings to user32 for finding top-level and child windows by class or title,
 * showing them, bringing them to the foreground and reading their title text.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

internal static class NativeWindowMethods
{
    [DllImport("User32.dll", EntryPoint = "FindWindow")]
    public static extern IntPtr FindWindow(string className, string windowTitle);

    [DllImport("user32.dll", EntryPoint = "FindWindowEx")]
    public static extern IntPtr FindWindowEx(IntPtr parentName, IntPtr childName,
        string className, string windowTitle);

    /// <summary>
    /// ShowWindowAsync posts the show command to the window's thread and returns without waiting
    /// for it to be handled.
    /// </summary>
    [DllImport("User32.dll", EntryPoint = "ShowWindowAsync")]
    public static extern int ShowWindowAsync(IntPtr windowName, int showWindowCommand);

    [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
    public static extern int SetForegroundWindow(IntPtr windowName);

    /// <summary>
    /// GetWindowText copies at most length minus one characters plus a terminator, so the
    /// StringBuilder's capacity must be at least length.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowText")]
    public static extern int GetWindowText(IntPtr windowHandle, StringBuilder stringBuilder, int length);
}
