using DrataFen.Enums;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace DrataFen.Drawings
{
    /// <summary>
    /// Pen strokes: each entry is one stroke's points (screen pixels) with its colour.
    /// </summary>
    public class FreehandDrawingShape : DrawingShape
    {
        public override ShapeType ShapeType { get; } = ShapeType.DrawingFreehand;

        public List<KeyValuePair<IReadOnlyList<Point>, Color>> positions { get; } = new List<KeyValuePair<IReadOnlyList<Point>, Color>>();

        public override void OnDraw(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.HighQuality;

            foreach (var stroke in positions.Where(x => x.Key.Count > 1))
            {
                using (Pen pen = new Pen(stroke.Value, BorderSize) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
                {
                    g.DrawLines(pen, stroke.Key.ToArray());
                }
            }

            g.SmoothingMode = SmoothingMode.None;
        }
    }
}
