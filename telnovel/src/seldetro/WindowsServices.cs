/*
 * Uses Win32 user32 calls through P/Invoke so a WPF window handle can be given the extended
 * transparent window style.
 */
using System;
using System.Runtime.InteropServices;

namespace seldetro
{
    // PInvoke signatures
    public static class WindowsServices
    {
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll", EntryPoint = "GetNextWindow")]
        private static extern IntPtr GetNextWindow(IntPtr hwnd, int cmd);

        private const int WS_EX_TRANSPARENT = 0x20;
        private const int GWL_EXSTYLE = (-20);

        public static void SetWindowExTransparent(
            IntPtr hwnd)
        {
            // The current extended style is read first and the flag is ORed into it, so extended
            // bits already set on the window survive the write.
            var extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            SetWindowLong(hwnd, GWL_EXSTYLE,
            extendedStyle | WS_EX_TRANSPARENT);
        }
    }
}
