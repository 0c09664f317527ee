using System.Drawing;
using System.Windows.Forms;

namespace DrataFen.Helpers
{
    /// <summary>
    /// Screen rectangles in physical pixels. "0Based" rectangles are relative to the top-left of
    /// the virtual screen (all monitors together), the others are absolute screen coordinates.
    /// </summary>
    public static class RectangleHelpers
    {
        public static Rectangle GetScreenBounds()
        {
            return SystemInformation.VirtualScreen;
        }

        public static Rectangle GetScreenBounds0Based()
        {
            return ToVirtualScreen0Based(GetScreenBounds());
        }

        public static Rectangle GetPrimaryScreenBounds0Based()
        {
            return ToVirtualScreen0Based(Screen.PrimaryScreen.Bounds);
        }

        /// <summary>
        /// The monitor the mouse cursor is on.
        /// </summary>
        public static Rectangle GetActiveScreenBounds0Based()
        {
            return ToVirtualScreen0Based(Screen.FromPoint(Cursor.Position).Bounds);
        }

        private static Rectangle ToVirtualScreen0Based(Rectangle rect)
        {
            Rectangle virtualScreen = GetScreenBounds();
            rect.Offset(-virtualScreen.X, -virtualScreen.Y);
            return rect;
        }
    }
}
