using DrataFen.Enums;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DrataFen.Drawings
{
    /// <summary>
    /// Numbered round badge: a filled circle with the number centred in TextColor.
    /// </summary>
    public class StepDrawingShape : DrawingShape
    {
        public override ShapeType ShapeType { get; } = ShapeType.DrawingStep;

        public int Number { get; set; }

        public Color TextColor { get; set; }

        public override void OnDraw(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.HighQuality;

            using (Brush fill = new SolidBrush(FillColor))
            {
                g.FillEllipse(fill, Rectangle);
            }

            using (Font font = new Font(FontFamily.GenericSansSerif, Rectangle.Height / 2f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (Brush text = new SolidBrush(TextColor))
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.DrawString(Number.ToString(), font, text, Rectangle, format);
            }

            g.SmoothingMode = SmoothingMode.None;
        }
    }
}
