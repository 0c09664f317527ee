using System.Drawing;

namespace DrataFen.Drawings
{
    /// <summary>
    /// Annotation that paints itself: border, fill and an optional shadow.
    /// </summary>
    public abstract class DrawingShape : BaseShape
    {
        public Color BorderColor { get; set; }

        public int BorderSize { get; set; }

        public Color FillColor { get; set; }

        public bool Shadow { get; set; }

        public Color ShadowColor { get; set; } = Color.FromArgb(125, 0, 0, 0);

        public Point ShadowOffset { get; set; } = new Point(0, 1);

        /// <summary>
        /// A border is only drawn when it has a width and a visible colour.
        /// </summary>
        public bool IsBorderVisible => BorderSize > 0 && BorderColor.A > 0;

        /// <summary>
        /// Paints the shape unscaled. Freehand strokes are shown by their ink canvas, so the base draws nothing.
        /// </summary>
        public virtual void OnDraw(Graphics g)
        {
        }
    }
}
