using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace DrataFen.Native
{
    public static class NativeMethods
    {
        /// <summary>
        /// DwmGetWindowAttribute attribute: non-zero when the window is cloaked (for example it
        /// sits on another virtual desktop) and so is not seen although it is "visible".
        /// </summary>
        public const int DWMWA_CLOAKED = 14;

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetProcessWorkingSetSize(IntPtr hProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// Suspend and resume every thread of a process (ntdll; there is no documented call that
        /// does it in one step).
        /// </summary>
        [DllImport("ntdll.dll")]
        public static extern int NtSuspendProcess(IntPtr processHandle);

        [DllImport("ntdll.dll")]
        public static extern int NtResumeProcess(IntPtr processHandle);

        [DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hwnd, int dwAttribute, out int pvAttribute, int cbAttribute);

        /// <summary>
        /// Frees what the garbage collector can and hands the process's unused working set back to
        /// Windows, after a capture window with its large bitmaps has gone.
        /// </summary>
        public static void TrimMemoryUse()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            using (Process process = Process.GetCurrentProcess())
            {
                // -1 for both sizes asks Windows to remove as many pages as it can.
                SetProcessWorkingSetSize(process.Handle, (IntPtr)(-1), (IntPtr)(-1));
            }
        }
    }
}
