using DrataFen.Helpers;
using System.Drawing;

namespace DrataFen.Capture
{
    public static class CapUtil
    {
        /// <summary>
        /// A picture of the whole desktop over all monitors; its top-left pixel is the top-left
        /// of the virtual screen.
        /// </summary>
        public static Bitmap TakeFullScreen()
        {
            return new Screenshot().CaptureRectangle(RectangleHelpers.GetScreenBounds());
        }
    }
}
