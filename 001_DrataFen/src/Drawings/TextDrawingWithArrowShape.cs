/*
 * Draws a callout made of a text box, its text and an arrow line, moved by hand-tuned offsets
 * chosen per arrow direction and, for the text, per scaling factor. DrawThingy2 does the drawing:
 * when ArrowLine is set it stores the editor flag and alternative factor, draws the box through
 * DrawRectangle2 if border or background is enabled, then the text through the DrawText2
 * overloads, then the arrow. FromEditorWindow and AlternativeScalingFactor here hide the base
 * class properties of the same names, so DrawText2 reads these while the inherited DrawText, used
 * by OnDraw, reads the base ones. The DrawThingy override has an empty body.
 */
using DrataFen.Enums;
using DrataFen.Extensions;
using DrataFen.Windows.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DrataFen.Drawings
{
    public class TextDrawingWithArrowShape : TextDrawingShape
    {
        /// <summary>
        /// Supplies the arrow's endpoints X1, Y1, X2, Y2 and its StrokeThickness; while it is null
        /// DrawThingy2 draws nothing at all, neither box nor text.
        /// </summary>
        public ArrowLine ArrowLine { get; set; }

        /// <summary>
        /// Hides the base property; DrawThingy2 sets this one and DrawText2 reads it.
        /// </summary>
        public bool FromEditorWindow { get; set; } = false;

        public float AlternativeScalingFactor { get; set; }

        public override ShapeType ShapeType { get; } = ShapeType.DrawingTextBackground;

        /// <summary>
        /// Uses the inherited rectangle drawing and DrawText, so it draws no arrow and applies none
        /// of this class's direction offsets.
        /// </summary>
        public override void OnDraw(Graphics g)
        {
            DrawRectangle(g);
            DrawText(g);
        }

        /// <summary>
        /// With an empty body, drawing through this signature paints nothing; this shape is drawn
        /// through DrawThingy2, which takes a direction.
        /// </summary>
        public override void DrawThingy(Graphics g, float scalingFactor)
        {
        }

        public void DrawThingy2(Graphics g, float scalingFactor, ArrowPointDirection arrowPointDirection, float alternativeScalingFactor = 1f, bool fromEditorWindow = false)
        {
            if (ArrowLine != null)
            {
                // Each draw takes its own flag and factor, so a draw outside the editor after one
                // from it uses the plain font size.
                FromEditorWindow = fromEditorWindow;
                AlternativeScalingFactor = alternativeScalingFactor;

                // Unlike the base DrawThingy, the border width is fixed at 3 and the box goes
                // through DrawRectangle2 so it moves with the arrow direction; the corner radius
                // stays 0.
                if (TextOptions.ShowBorder || TextOptions.ShowBackground)
                {
                    DrawRectangle2(g,
                                  TextOptions.BorderColor,
                                  3,
                                  TextOptions.BackgroundColor,
                                  Rectangle, 0, scalingFactor, TextOptions.ShowBorder, TextOptions.ShowBackground, arrowPointDirection);
                }

                DrawText2(g, arrowPointDirection, scalingFactor);

                // The arrow is drawn last, in the border color, so it paints over the box and the
                // text.
                DrawArrow(g, TextOptions.BorderColor, ArrowLine.StrokeThickness, arrowPointDirection, scalingFactor);
            }
        }


        protected void DrawText2(Graphics g, ArrowPointDirection arrowPointDirection, float scalingFactor = 1f)
        {
            DrawText2(g, Text, TextOptions, Rectangle, arrowPointDirection, scalingFactor);
        }

        protected void DrawText2(Graphics g, string text, TextDrawingOptions options, Rectangle rect, ArrowPointDirection arrowPointDirection, float scalingFactor = 1f)
        {
            DrawText2(g, text, options.Color, options, rect, arrowPointDirection, scalingFactor);
        }

        protected void DrawText2(Graphics g, string text, Color textColor, TextDrawingOptions options, Rectangle rect, ArrowPointDirection arrowPointDirection, float scalingFactor = 1f)
        {
            Console.WriteLine("BLAABLA: " + scalingFactor.ToString());
            // Starts as an all-zero rectangle; a direction outside the four cases leaves it so,
            // and the size check below then skips the text.
            RectangleF rectNew = new RectangleF();

            switch (arrowPointDirection)
            {
                case ArrowPointDirection.Left:
                    // Left places the text at rect.X + 13 and rect.Y - 4 with the rectangle's own
                    // size; rect.X 100 and rect.Y 50 give (113, 46).
                    rectNew.X = (float)(rect.X + 6 + 9 - 2);
                    rectNew.Y = (float)(rect.Y + 6 - 10);
                    // Width and height are taken whole, without the 9-unit trim the base DrawText
                    // makes.
                    rectNew.Width = rect.Width;
                    rectNew.Height = rect.Height;

                    // The factor is matched exactly as a double; the listed values are exact in
                    // float and double alike, so they hit their cases, while an unlisted factor
                    // such as 1.1 or 2.75 keeps the unscaled position and size.
                    if (scalingFactor != 1)
                    {
                        switch ((double)scalingFactor)
                        {
                            case 1.25:
                                // Each case scales the base position and size by the factor and
                                // adds a per-factor nudge: (113, 46) at 1.25 becomes (137.25,
                                // 58.5).
                                rectNew.X = rectNew.X * scalingFactor - 4;
                                rectNew.Y = rectNew.Y * scalingFactor + 1;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 1.5:
                                rectNew.X = rectNew.X * scalingFactor - 5;
                                rectNew.Y = rectNew.Y * scalingFactor - 3;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 1.75:
                                rectNew.X = rectNew.X * scalingFactor - 6;
                                rectNew.Y = rectNew.Y * scalingFactor - 2;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 2.0:
                                rectNew.X = rectNew.X * scalingFactor - 2;
                                rectNew.Y = rectNew.Y * scalingFactor + 1;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            // The factors 2.25, 2.5, 3.0, 3.25 and 3.5 share one nudge of 6 units
                            // left and 6 up.
                            case 2.5:
                            case 3.0:
                            case 3.25:
                            case 3.5:
                            case 2.25:
                                rectNew.X = rectNew.X * scalingFactor - 6;
                                rectNew.Y = rectNew.Y * scalingFactor - 6;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;         
                        }
                    }
                    break;
                case ArrowPointDirection.Top:
                    // Top starts at rect.X - 3 and rect.Y + 9; its per-factor nudges differ from
                    // Left's, as each direction's do.
                    rectNew.X = (float)(rect.X + 6 - 7 - 2);
                    rectNew.Y = (float)(rect.Y + 6 + 3);
                    rectNew.Width = rect.Width;
                    rectNew.Height = rect.Height;

                    if (scalingFactor != 1)
                    {
                        switch ((double)scalingFactor)
                        {
                            case 1.25:
                                rectNew.X = rectNew.X * scalingFactor - 5;
                                rectNew.Y = rectNew.Y * scalingFactor - 1;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 1.5:
                                rectNew.X = rectNew.X * scalingFactor - 5;
                                rectNew.Y = rectNew.Y * scalingFactor - 3;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 1.75:
                                rectNew.X = rectNew.X * scalingFactor - 7;
                                rectNew.Y = rectNew.Y * scalingFactor - 4;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 2.0:
                                rectNew.X = rectNew.X * scalingFactor - 3;
                                rectNew.Y = rectNew.Y * scalingFactor;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 2.5:
                            case 3.0:
                            case 3.25:
                            case 3.5:
                            case 2.25:
                                rectNew.X = rectNew.X * scalingFactor - 7;
                                rectNew.Y = rectNew.Y * scalingFactor - 7;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                        }
                    }
                    break;
                case ArrowPointDirection.Bottom:
                    // Bottom starts at rect.X - 3 and rect.Y - 18, lifting the text 18 units above
                    // the rectangle's top.
                    rectNew.X = (float)(rect.X + 6 - 7 - 2);
                    rectNew.Y = (float)(rect.Y + 6 - 24);
                    rectNew.Width = rect.Width;
                    rectNew.Height = rect.Height;

                    if (scalingFactor != 1)
                    {
                        switch ((double)scalingFactor)
                        {
                            case 1.25:
                                rectNew.X = rectNew.X * scalingFactor - 2;
                                rectNew.Y = rectNew.Y * scalingFactor;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 1.5:
                                rectNew.X = rectNew.X * scalingFactor - 4;
                                rectNew.Y = rectNew.Y * scalingFactor - 3;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 1.75:
                                rectNew.X = rectNew.X * scalingFactor - 4;
                                rectNew.Y = rectNew.Y * scalingFactor - 3;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 2.0:
                                rectNew.X = rectNew.X * scalingFactor - 1;
                                rectNew.Y = rectNew.Y * scalingFactor + 1;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 2.5:
                            case 3.0:
                            case 3.25:
                            case 3.5:
                            case 2.25:
                                rectNew.X = rectNew.X * scalingFactor - 5;
                                rectNew.Y = rectNew.Y * scalingFactor - 6;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                        }
                    }
                    break;
                case ArrowPointDirection.Right:
                    // Right starts at rect.X - 20 and rect.Y - 4, the largest leftward shift of
                    // the four directions.
                    rectNew.X = (float)(rect.X + 6 - 24 - 2);
                    rectNew.Y = (float)(rect.Y + 6 - 10);
                    rectNew.Width = rect.Width;
                    rectNew.Height = rect.Height;

                    if (scalingFactor != 1)
                    {
                        switch ((double)scalingFactor)
                        {
                            case 1.25:
                                rectNew.X = rectNew.X * scalingFactor - 4;
                                rectNew.Y = rectNew.Y * scalingFactor;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 1.5:
                                rectNew.X = rectNew.X * scalingFactor - 5;
                                rectNew.Y = rectNew.Y * scalingFactor - 3;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 1.75:
                                rectNew.X = rectNew.X * scalingFactor - 6;
                                rectNew.Y = rectNew.Y * scalingFactor - 3;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 2.0:
                                rectNew.X = rectNew.X * scalingFactor - 2;
                                rectNew.Y = rectNew.Y * scalingFactor + 1;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                            case 2.5:
                            case 3.0:
                            case 3.25:
                            case 3.5:
                            case 2.25:
                                rectNew.X = rectNew.X * scalingFactor - 6;
                                rectNew.Y = rectNew.Y * scalingFactor - 6;
                                rectNew.Width = rectNew.Width * scalingFactor;
                                rectNew.Height = rectNew.Height * scalingFactor;
                                break;
                        }
                    }
                    break;
            }


            // Same font sizing as the base DrawText, but reading this class's FromEditorWindow and
            // AlternativeScalingFactor, which DrawThingy2 has just set.
            if (FromEditorWindow)
            {
                if (!string.IsNullOrEmpty(text) && (rectNew.Width > 10) && (rectNew.Height > 10))
                {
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
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                        g.DrawString(text, font, brush, rectNew, format);
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                    }
                }
            }
            else
            {
                // Outside the editor the font is Size + 1 whatever the factor; only the layout
                // rectangle is scaled.
                if (!string.IsNullOrEmpty(text) && (rectNew.Width > 10) && (rectNew.Height > 10))
                {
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


        /// <summary>
        /// rect is a Rectangle struct passed by value, so the shifts below change only this copy,
        /// not the shape's Rectangle.
        /// </summary>
        protected void DrawRectangle2(Graphics g, Color borderColor, int borderSize, Color fillColor, Rectangle rect, int cornerRadius, float scalingFactor, bool showBorder, bool showBackground, ArrowPointDirection arrowPointDirection)
        {
            Brush fillBrush = null;
            Pen borderPen = null;

            // Every direction first moves 6 right plus trunc(4 × factor), and 6 down less trunc(4
            // × factor), and grows 3 wide and 7 tall without scaling; at factor 1.5 that is X + 12
            // and Y + 0.
            rect.X = rect.X + 6 + (int)(4f * scalingFactor);
            rect.Y = rect.Y + 6 - (int)(4f * scalingFactor);
            rect.Width = rect.Width + 3;
            rect.Height = rect.Height + 7;

            // Net offsets at factor 1: Left (+6, -8), Top (-10, +5), Bottom (-9, -22), Right (-27,
            // -8). Each term is truncated on its own, so at 1.25 the Left Y term is 12, not 12.5.
            // Any other direction keeps only the common shift.
            switch (arrowPointDirection)
            {
                case ArrowPointDirection.Left:
                    rect.X = rect.X - (int)(4f * scalingFactor);
                    rect.Y = rect.Y - (int)(10f * scalingFactor);
                    break;
                case ArrowPointDirection.Top:
                    rect.X = rect.X - (int)(20f * scalingFactor);
                    rect.Y = rect.Y + (int)(3f * scalingFactor);
                    break;
                case ArrowPointDirection.Bottom:
                    rect.X = rect.X - (int)(19f * scalingFactor);
                    rect.Y = rect.Y - (int)(24f * scalingFactor);
                    break;
                case ArrowPointDirection.Right:
                    rect.X = rect.X - (int)(37f * scalingFactor);
                    rect.Y = rect.Y - (int)(10f * scalingFactor);
                    break;
            }

            try
            {
                // The brush exists only for a visible fill color with the background shown, and
                // the pen only for a positive width and visible color with the border shown;
                // either can reach DrawRoundedRectangle as null. The non-short-circuit & gives the
                // same result as && here.
                if ((fillColor.A > 0) & showBackground)
                {
                    fillBrush = new SolidBrush(fillColor);
                }

                if ((borderSize > 0 && borderColor.A > 0) & showBorder)
                {
                    borderPen = new Pen(borderColor, borderSize);
                }

                // DrawThingy2 passes a radius of 0, so from there the smoothing and pixel-offset
                // modes are left as the Graphics had them; otherwise even border widths also get a
                // half-pixel offset.
                if (cornerRadius > 0)
                {
                    g.SmoothingMode = SmoothingMode.HighQuality;

                    if (borderSize % 2 == 0)
                    {
                        g.PixelOffsetMode = PixelOffsetMode.Half;
                    }
                }

                g.DrawRoundedRectangle(fillBrush, borderPen, rect, cornerRadius, scalingFactor);

                // Modes are reset to None and Default rather than restored; an exception from the
                // drawing call skips this reset, though finally still disposes the brush and pen.
                g.SmoothingMode = SmoothingMode.None;
                g.PixelOffsetMode = PixelOffsetMode.Default;
            }
            finally
            {
                fillBrush?.Dispose();
                borderPen?.Dispose();
            }
        }

        /// <summary>
        /// Builds the arrow pen: a filled head path becomes the pen's custom end cap, so any line
        /// drawn with it ends in an arrowhead. The caller owns the returned pen and disposes it, as
        /// DrawArrow does.
        /// </summary>
        protected Pen CreatePen(Color borderColor, float borderSize)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                int endHookSize = 2;
                int endHookHeight = 6;
                int endHookOffset = 1;

                // Create curve to draw line as flat at the end of the hook
                path.AddLine(new Point(0, 0), new Point(-endHookSize, -endHookHeight));
                // The closed figure runs from the tip at (0, 0) to (-2, -6), curves through (0,
                // -5) to (2, -6) and back to the tip: a head 4 wide and 6 deep whose base bows 1
                // unit toward the tip, in units that scale with the pen width.
                path.AddCurve(new Point[]{new Point(-endHookSize, -endHookHeight),
                                                  new Point(0, -endHookHeight + endHookOffset),
                                                  new Point(endHookSize, -endHookHeight)});
                path.CloseFigure();

                // BaseInset is 5, the head's depth at the centre of its bowed base (6 − 1), and
                // sets how far the line is inset from the cap.
                CustomLineCap cap = new CustomLineCap(path, null)
                {
                    BaseInset = endHookHeight - endHookOffset
                };

                Pen linePen = new Pen(borderColor, borderSize);
                linePen.CustomEndCap = cap;
                linePen.LineJoin = LineJoin.Round;
                // The pen keeps its own copy of the cap.
                cap.Dispose();

                return linePen;
            }
        }


        /// <summary>
        /// borderSize arrives as a double and is converted to float for the pen; the half-pixel
        /// offset applies only to exact even values, so 2.0 gets it and 1.5 or 3 do not.
        /// </summary>
        protected void DrawArrow(Graphics g, Color borderColor, double borderSize, ArrowPointDirection arrowPointDirection, float scalingFactor = 1)
        {
            float borderThickness = Convert.ToSingle(borderSize);

            g.SmoothingMode = SmoothingMode.HighQuality;

            if (borderSize % 2 == 0)
            {
                g.PixelOffsetMode = PixelOffsetMode.Half;
            }

            //Draw Arrow
            using (Pen pen = CreatePen(borderColor, borderThickness))
            {
                // At a factor other than 1 each direction nudges its endpoints by a few units
                // before scaling: Left and Right shift X, Top and Bottom shift Y. The truncating
                // casts sit in different places, so Left's start X for X1 = 100.7 at 1.5 is
                // (int)98.7 × 1.5 = 147, while Top's start Y is truncated after scaling. An
                // unlisted direction draws no arrow.
                if (scalingFactor != 1)
                {
                    switch (arrowPointDirection)
                    {
                        case ArrowPointDirection.Left:
                            g.DrawLine(pen, (int)(ArrowLine.X1 - 2) * scalingFactor, (int)ArrowLine.Y1 * scalingFactor, (int)(ArrowLine.X2 - 5) * scalingFactor, (int)ArrowLine.Y2 * scalingFactor);
                            break;
                        case ArrowPointDirection.Top:
                            g.DrawLine(pen, (int)ArrowLine.X1 * scalingFactor, (int)((ArrowLine.Y1 - 4) * scalingFactor), (int)ArrowLine.X2 * scalingFactor, (int)(ArrowLine.Y2 - 5) * scalingFactor);
                            break;
                        case ArrowPointDirection.Bottom:
                            g.DrawLine(pen, (int)ArrowLine.X1 * scalingFactor, (int)((ArrowLine.Y1 - 3) * scalingFactor), (int)ArrowLine.X2 * scalingFactor, (int)(ArrowLine.Y2 + 5) * scalingFactor);
                            break;                            
                        case ArrowPointDirection.Right:
                            g.DrawLine(pen, (int)(ArrowLine.X1 - 3) * scalingFactor, (int)ArrowLine.Y1 * scalingFactor, (int)(ArrowLine.X2 + 5) * scalingFactor, (int)ArrowLine.Y2 * scalingFactor);
                            break;
                    }
                }
                else
                {
                    // At factor 1 the endpoints are only truncated, with no per-direction nudge.
                    g.DrawLine(pen, (int)ArrowLine.X1, (int)ArrowLine.Y1, (int)ArrowLine.X2, (int)ArrowLine.Y2);
                }
            }

            // Reset to None and Default, not to the modes the Graphics had before.
            g.SmoothingMode = SmoothingMode.None;
            g.PixelOffsetMode = PixelOffsetMode.Default;
        }
    }
}
