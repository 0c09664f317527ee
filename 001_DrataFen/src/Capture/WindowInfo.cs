using DrataFen.Native;
using System;

namespace DrataFen.Capture
{
    /// <summary>
    /// Live state of one top-level window, read from Windows on each access.
    /// </summary>
    public class WindowInfo
    {
        public IntPtr Handle { get; }

        public WindowInfo(IntPtr handle)
        {
            Handle = handle;
        }

        public bool IsVisible => NativeMethods.IsWindowVisible(Handle);

        public bool IsMinimized => NativeMethods.IsIconic(Handle);

        public bool IsCloaked
        {
            get
            {
                return NativeMethods.DwmGetWindowAttribute(Handle, NativeMethods.DWMWA_CLOAKED, out int cloaked, sizeof(int)) == 0 && cloaked != 0;
            }
        }
    }
}
