using DrataFen.Enums;
using DrataFen.Extensions;
using System.Drawing;

namespace DrataFen.Drawings
{
    /// <summary>
    /// Box annotation, painted by DrawThingy at the display scaling factor.
    /// </summary>
    public class RectangleDrawingShape : DrawingShape
    {
        public override ShapeType ShapeType { get; } = ShapeType.DrawingRectangle;

        /// <summary>
        /// The short form is the 4-argument one at the default alternative factor, outside the editor.
        /// </summary>
        public virtual void DrawThingy(Graphics g, float scalingFactor)
        {
            DrawThingy(g, scalingFactor, 1f, false);
        }

        public virtual void DrawThingy(Graphics g, float scalingFactor, float alternativeScalingFactor = 1f, bool fromEditorWindow = false)
        {
            DrawRectangle(g, BorderColor, BorderSize, FillColor, Rectangle, 0, scalingFactor, true, true);
        }

        protected void DrawRectangle(Graphics g)
        {
            DrawRectangle(g, BorderColor, BorderSize, FillColor, Rectangle, 0, 1f, true, true);
        }

        /// <summary>
        /// Rectangle and corner radius are multiplied by scalingFactor; the border width is not.
        /// A transparent colour or a hidden part draws nothing for that part.
        /// </summary>
        protected void DrawRectangle(Graphics g, Color borderColor, int borderSize, Color fillColor, Rectangle rect, int cornerRadius, float scalingFactor, bool showBorder, bool showBackground)
        {
            Brush fillBrush = null;
            Pen borderPen = null;

            try
            {
                if (fillColor.A > 0 && showBackground)
                {
                    fillBrush = new SolidBrush(fillColor);
                }

                if (borderSize > 0 && borderColor.A > 0 && showBorder)
                {
                    borderPen = new Pen(borderColor, borderSize);
                }

                g.DrawRoundedRectangle(fillBrush, borderPen, rect, cornerRadius, scalingFactor);
            }
            finally
            {
                fillBrush?.Dispose();
                borderPen?.Dispose();
            }
        }
    }
}
