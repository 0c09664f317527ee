using DrataFen.Enums;
using System.Collections.Generic;
using System.Drawing;

namespace DrataFen.Drawings
{
    /// <summary>
    /// Pen strokes: each entry is one stroke's points (screen pixels) with its colour.
    /// </summary>
    public class FreehandDrawingShape : DrawingShape
    {
        public override ShapeType ShapeType { get; } = ShapeType.DrawingFreehand;

        public List<KeyValuePair<IReadOnlyList<Point>, Color>> positions { get; } = new List<KeyValuePair<IReadOnlyList<Point>, Color>>();
    }
}
