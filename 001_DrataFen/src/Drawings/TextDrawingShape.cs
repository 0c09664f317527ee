/*
 * Draws a text box: an optional border and background rectangle, then the text laid out inside it.
 * DrawThingy stores the editor flag and alternative factor, draws the rectangle only when border
 * or background is enabled, then draws the text scaled by the given factor. OnDraw draws the
 * rectangle through the inherited overload and the text at factor 1. The DrawText overloads fill
 * in text, options, rectangle and color, and the last one builds an inset layout rectangle, picks
 * a font size and draws. Text is skipped when it is empty or its layout area is 10 units or less
 * wide or tall.
 */
using DrataFen.Config;
using DrataFen.Enums;
using DrataFen.Windows.Controls;
using System.Drawing;

namespace DrataFen.Drawings
{
    public class TextDrawingShape : RectangleDrawingShape
    {
        public string Text { get; set; }

        public TextDrawingOptions TextOptions { get; set; }

        public virtual bool SupportGradient { get; } = false;

        /// <summary>
        /// Chooses the font-size branch in DrawText; OnDraw does not set it, so an OnDraw after
        /// DrawThingy uses whatever value the last DrawThingy stored.
        /// </summary>
        public bool FromEditorWindow { get; set; } = false;

        public float AlternativeScalingFactor { get; set; }

        public override ShapeType ShapeType { get; } = ShapeType.DrawingTextBackground;

        public override void OnDraw(Graphics g)
        {
            DrawRectangle(g);
            DrawText(g);
        }

        public override void DrawThingy(Graphics g, float scalingFactor, float alternativeScalingFactor = 1f, bool fromEditorWindow = false)
        {
            // Each draw takes its own flag and factor, so editor mode does not outlast its draw.
            FromEditorWindow = fromEditorWindow;
            AlternativeScalingFactor = alternativeScalingFactor;

            // The two flags are passed on as well, so the call can draw the border, the background
            // or both; the corner radius is 0.
            if (TextOptions.ShowBorder || TextOptions.ShowBackground)
            {
                DrawRectangle(g,
                              TextOptions.BorderColor,
                              AppConfig.default_line_width, 
                              TextOptions.BackgroundColor,
                              Rectangle, 0, scalingFactor, TextOptions.ShowBorder, TextOptions.ShowBackground);
            }

            DrawText(g, scalingFactor);
        }

        protected void DrawText(Graphics g, float scalingFactor = 1f)
        {
            DrawText(g, Text, TextOptions, Rectangle, scalingFactor);
        }

        protected void DrawText(Graphics g, string text, TextDrawingOptions options, Rectangle rect, float scalingFactor = 1f)
        {
            DrawText(g, text, options.Color, options, rect, scalingFactor);
        }

        protected void DrawText(Graphics g, string text, Color textColor, TextDrawingOptions options, Rectangle rect, float scalingFactor = 1f)
        {
            // Shifts right by 9 units times the factor and scales width and height, but leaves X
            // and Y unscaled; rect (10, 20, 100, 40) at factor 1.5 gives X 23.5, Y 20, width
            // 136.5, height 60.
            RectangleF rectNew = new RectangleF(rect.X + 9 * scalingFactor, rect.Y, rect.Width * scalingFactor - 9 * scalingFactor, rect.Height * scalingFactor);

            // With no box drawn, the text moves 3 units times the factor back left, so at factor 1
            // the inset is 6 instead of 9.
            if (options.ShowBorder == false && options.ShowBackground == false)
            {
                rectNew.X = rectNew.X - 3 * scalingFactor;
            }

            if (FromEditorWindow)
            {
                if (!string.IsNullOrEmpty(text) && (rectNew.Width > 10) && (rectNew.Height > 10))
                {
                    // Editor size is Size + 1 less 3/a when a > 1, otherwise less 2/a: Size 12
                    // gives 11 at a = 1.5 or a = 1, and 9 at a = 0.5.
                    float fontSize = options.Size + 1;

                    if (AlternativeScalingFactor > 1)
                    {
                        fontSize -= 3 / AlternativeScalingFactor;
                    }
                    else
                    {
                        fontSize -= 2 / AlternativeScalingFactor;
                    }

                    using (Font font = new Font(options.Font, fontSize, options.Style))
                    using (Brush brush = new SolidBrush(textColor))
                    using (StringFormat format = new StringFormat(StringFormat.GenericTypographic)
                    {
                        Alignment = options.AlignmentHorizontal,
                        LineAlignment = options.AlignmentVertical
                    })
                    {
                        // The hint is set for this call and then put back to SystemDefault, not to
                        // the value the Graphics had before.
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                        g.DrawString(text, font, brush, rectNew, format);
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(text) && (rectNew.Width > 10) && (rectNew.Height > 10))
                {
                    // Outside the editor the font is Size + 1 whatever the factor; only the layout
                    // rectangle grows with it.
                    using (Font font = new Font(options.Font, options.Size + 1, options.Style))
                    using (Brush brush = new SolidBrush(textColor))
                    using (StringFormat format = new StringFormat(StringFormat.GenericTypographic)
                    {
                        Alignment = options.AlignmentHorizontal,
                        LineAlignment = options.AlignmentVertical
                    })
                    {
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                        g.DrawString(text, font, brush, rectNew, format);
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                    }
                }
            }
                
        }
    }
}
