/*
 * Draws an annotation arrow as a single antialiased line with a round tail and a filled head,
 * coloured and sized by the inherited BorderColor and BorderSize.
 */
using DrataFen.Enums;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DrataFen.Drawings
{
    /// <summary>
    /// Straight arrow from StartPosition to EndPosition, the head at the end.
    /// </summary>
    public class ArrowDrawingShape : DrawingShape
    {
        public override ShapeType ShapeType { get; } = ShapeType.DrawingArrow;

        public Point StartPosition { get; set; }

        public Point EndPosition { get; set; }

        public override void OnDraw(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.HighQuality;

            // AdjustableArrowCap sizes scale with the pen width, so a 3-pixel pen gives a head 12
            // pixels wide and 18 long.
            using (Pen pen = new Pen(BorderColor, BorderSize) { StartCap = LineCap.Round })
            using (AdjustableArrowCap cap = new AdjustableArrowCap(4, 6))
            {
                pen.CustomEndCap = cap;
                g.DrawLine(pen, StartPosition, EndPosition);
            }

            // Leaves the Graphics at None rather than the mode it had before.
            g.SmoothingMode = SmoothingMode.None;
        }
    }
}
