using System.Drawing;

namespace DrataFen.Capture
{
    /// <summary>
    /// A window and where it was on the screen, used to snap a selection to it.
    /// </summary>
    public class SimpleWindowInfo
    {
        /// <summary>
        /// Window bounds in absolute screen pixels.
        /// </summary>
        public Rectangle Rectangle { get; set; }

        public WindowInfo WindowInfo { get; set; }
    }
}
