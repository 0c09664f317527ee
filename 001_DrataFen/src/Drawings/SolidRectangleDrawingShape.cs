using DrataFen.Enums;

namespace DrataFen.Drawings
{
    /// <summary>
    /// Filled box without a border, used to cover part of the screen.
    /// </summary>
    public class SolidRectangleDrawingShape : RectangleDrawingShape
    {
        public override ShapeType ShapeType { get; } = ShapeType.DrawingFilledRectangle;
    }
}
