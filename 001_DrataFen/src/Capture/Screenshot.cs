using System.Drawing;
using System.Drawing.Imaging;

namespace DrataFen.Capture
{
    /// <summary>
    /// Takes pictures of the screen through GDI.
    /// </summary>
    public class Screenshot
    {
        /// <summary>
        /// Copies the given part of the desktop, in absolute screen pixels, into a new bitmap.
        /// </summary>
        public Bitmap CaptureRectangle(Rectangle rect)
        {
            Bitmap bmp = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.CopyFromScreen(rect.X, rect.Y, 0, 0, rect.Size, CopyPixelOperation.SourceCopy);
            }
            return bmp;
        }
    }
}
