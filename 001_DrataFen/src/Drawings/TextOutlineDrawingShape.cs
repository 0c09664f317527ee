/*
 * Draws text as an outlined path with an optional drop shadow, using the border and shadow
 * settings of the inherited shape. OnDraw hands the text options, text color, BorderColor,
 * BorderSize and Rectangle to DrawTextWithOutline, which turns the string into a GraphicsPath and
 * paints shadow, border stroke and fill in that order. It takes no scaling factor and reports
 * gradient support.
 */
using DrataFen.Enums;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DrataFen.Drawings
{
    public class TextOutlineDrawingShape : TextDrawingShape
    {
        public override ShapeType ShapeType { get; } = ShapeType.DrawingTextOutline;

        public override bool SupportGradient { get; } = true;

        public override void OnDraw(Graphics g)
        {
            DrawTextWithOutline(g, Text, TextOptions, TextOptions.Color, BorderColor, BorderSize, Rectangle);
        }

        protected void DrawTextWithOutline(Graphics g, string text, TextDrawingOptions options, Color textColor, Color borderColor, int borderSize, Rectangle rect)
        {
            // Nothing is drawn for empty text or a rectangle 10 units or less wide or tall.
            if (!string.IsNullOrEmpty(text) && rect.Width > 10 && rect.Height > 10)
            {
                using (GraphicsPath gp = new GraphicsPath())
                {
                    // Winding fill keeps overlapping glyph contours filled instead of leaving
                    // holes where they cross.
                    gp.FillMode = FillMode.Winding;

                    using (Font f = new Font(options.Font, options.Size, options.Style))
                    using (StringFormat format = new StringFormat()
                    {
                        Alignment = options.AlignmentHorizontal,
                        LineAlignment = options.AlignmentVertical
                    })
                    {
                        // Converts the point size to device units for AddString: 12 pt at 96 dpi
                        // gives 16.
                        float emSize = g.DpiY * f.SizeInPoints / 72;
                        gp.AddString(text, f.FontFamily, (int)f.Style, emSize, rect, format);
                    }

                    RectangleF rectBounds = gp.GetBounds();

                    // Text that yields no outline returns here, before the smoothing mode is
                    // changed.
                    if (rectBounds.IsEmpty) return;

                    g.SmoothingMode = SmoothingMode.HighQuality;

                    if (Shadow)
                    {
                        // The path is moved by ShadowOffset, painted in ShadowColor (stroked at
                        // the border width if the border is visible, else filled), then moved back
                        // so border and fill use the original position.
                        using (Matrix shadowOffset = new Matrix())
                        {
                            shadowOffset.Translate(ShadowOffset.X, ShadowOffset.Y);
                            gp.Transform(shadowOffset);

                            if (IsBorderVisible)
                            {
                                using (Pen shadowPen = new Pen(ShadowColor, borderSize)
                                { LineJoin = LineJoin.Round })
                                {
                                    g.DrawPath(shadowPen, gp);
                                }
                            }
                            else
                            {
                                using (Brush shadowBrush = new SolidBrush(ShadowColor))
                                {
                                    g.FillPath(shadowBrush, gp);
                                }
                            }

                            shadowOffset.Reset();
                            shadowOffset.Translate(-ShadowOffset.X, -ShadowOffset.Y);
                            gp.Transform(shadowOffset);
                        }
                    }

                    // The border is stroked before the fill, so the fill covers the inner half of
                    // the stroke and the outline shows only outside the glyphs; round joins avoid
                    // spikes at sharp corners.
                    if (IsBorderVisible)
                    {
                        using (Pen borderPen = new Pen(borderColor, borderSize)
                        { LineJoin = LineJoin.Round })
                        {
                            g.DrawPath(borderPen, gp);
                        }
                    }

                    Brush textBrush = null;

                    try
                    {
                        textBrush = new SolidBrush(textColor);
                        g.FillPath(textBrush, gp);
                    }
                    finally
                    {
                        if (textBrush != null)
                        {
                            textBrush.Dispose();
                        }
                    }

                    // Smoothing is reset to None, not to its earlier value, and this is skipped if
                    // a drawing call throws.
                    g.SmoothingMode = SmoothingMode.None;
                }
            }
        }
    }
}
