using System;
using System.Windows;

namespace DrataFen.Windows
{
    public partial class RegionRecordWindow : Window, IDisposable
    {
        public static readonly int STATE_READY = 0;
        public static readonly int STATE_INTERMEDIATE = 1;
        public static readonly int STATE_SELECTED = 2;
        public static readonly int STATE_RECORDING = 3;
        public static readonly int STATE_RECORDED = 4;
        public static readonly int STATE_SAVE = 5;
        public static readonly int STATE_SHARE = 6;

        /// <summary>
        /// Which corner a resize drag anchors from is named by the mode: TL, TR, BL, BR; Move
        /// shifts the selection without resizing.
        /// </summary>
        public enum DragMode { Move, ResizeTL, ResizeTR, ResizeBL, ResizeBR }
        public enum DeviceCap
        {
            /// <summary>
            /// These values are GDI GetDeviceCaps indexes, so they must keep these exact numbers.
            /// </summary>
            VERTRES = 10,
            DESKTOPVERTRES = 117,

            // http://pinvoke.net/default.aspx/gdi32/GetDeviceCaps.html
            LOGPIXELSY = 90,
        }

        /// <summary>
        /// Laid out as two ints, X then Y, matching the Win32 POINT struct.
        /// </summary>
        internal struct Win32Point
        {
            public int X;
            public int Y;
        }
    }
}
