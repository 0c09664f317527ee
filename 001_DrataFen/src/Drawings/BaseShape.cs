using DrataFen.Enums;
using System.Drawing;

namespace DrataFen.Drawings
{
    /// <summary>
    /// Root of every annotation: what kind of shape it is and where it sits, in window units.
    /// </summary>
    public abstract class BaseShape
    {
        public abstract ShapeType ShapeType { get; }

        public Rectangle Rectangle { get; set; }
    }
}
