/*
 * Turns the record window's tool settings into drawing shapes, one factory per annotation tool,
 * and converts WPF colours to System.Drawing colours through ToDrawing. The box, filled box and
 * arrow factories take an optional previous shape and prefer its colour. Both text shapes share
 * one option builder that reads the current settings. The effect shapes need no settings, except
 * highlight, which starts at strength 100.
 */
using DrataFen.Config;
using DrataFen.Drawings;
using DrataFen.Enums;
using DrataFen.Windows.Controls;
using System.Drawing;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace DrataFen.Capture
{
    /// <summary>
    /// Builds the drawing shape for each annotation tool of the record window. Colours come from
    /// the window (WPF colours) or from the settings; a new box, filled box or arrow takes the
    /// colour the user gave the last one of its kind.
    /// </summary>
    public static class AnnotateUtil
    {
        /// <summary>
        /// The last shape passes on its border colour only when it is a RectangleDrawingShape whose
        /// ShapeType is DrawingRectangle; a null or any other last shape falls back to the given
        /// colour. The fill is transparent, so only the outline is drawn.
        /// </summary>
        public static RectangleDrawingShape genRectangleDrawingShape(int lineWidth, Color color, ShapeWrapper last)
        {
            return new RectangleDrawingShape
            {
                BorderSize = lineWidth,
                BorderColor = last?.Shape is RectangleDrawingShape box && box.ShapeType == ShapeType.DrawingRectangle ? box.BorderColor : ToDrawing(color),
                FillColor = System.Drawing.Color.Transparent
            };
        }

        /// <summary>
        /// When last is null, or its shape is not a SolidRectangleDrawingShape, the cast yields
        /// null and the given colour is used.
        /// </summary>
        public static SolidRectangleDrawingShape genSolidRectangleDrawingShape(Color color, ShapeWrapper last)
        {
            return new SolidRectangleDrawingShape
            {
                FillColor = (last?.Shape as SolidRectangleDrawingShape)?.FillColor ?? ToDrawing(color)
            };
        }

        public static StepDrawingShape genStepDrawingShape(int number, Color background, Color foreground)
        {
            return new StepDrawingShape
            {
                Number = number,
                FillColor = ToDrawing(background),
                TextColor = ToDrawing(foreground)
            };
        }

        /// <summary>
        /// With a last arrow, its shape's border colour is used. Without one, the background
        /// argument, not the foreground, becomes the line colour.
        /// </summary>
        public static ArrowDrawingShape genArrowDrawingShape(int lineWidth, Color foreground, Color background, ArrowShape last)
        {
            return new ArrowDrawingShape
            {
                BorderSize = lineWidth,
                BorderColor = last?.Shape.BorderColor ?? ToDrawing(background)
            };
        }

        /// <summary>
        /// The width comes from thickness, and the colour comes from the string, parsed by the WPF
        /// ColorConverter, which accepts a name or hex such as "#FFFF0000"; a string it cannot
        /// parse throws.
        /// </summary>
        public static FreehandDrawingShape genFreeHandDrawingShape(int lineWidth, Color foreground, string color, int thickness, FreehandShape last)
        {
            return new FreehandDrawingShape
            {
                BorderSize = thickness,
                BorderColor = ToDrawing((Color)ColorConverter.ConvertFromString(color))
            };
        }

        public static TextDrawingShape genTextDrawingShape(string text, FontFamily font)
        {
            return new TextDrawingShape { Text = text, TextOptions = TextOptions(font) };
        }

        public static TextDrawingWithArrowShape genTextDrawingWithArrowShape(string text, FontFamily font)
        {
            return new TextDrawingWithArrowShape { Text = text, TextOptions = TextOptions(font) };
        }

        public static PixelateEffectShape genPixelateEffectShape()
        {
            return new PixelateEffectShape();
        }

        public static BlurEffectShape getBlurEffectShape()
        {
            return new BlurEffectShape();
        }

        public static HighlightEffectShape genHighlightEffectShape()
        {
            return new HighlightEffectShape { Strength = 100 };
        }

        /// <summary>
        /// Text in the default font, size and colours of the settings, with the frame and the
        /// background the settings ask for.
        /// </summary>
        private static TextDrawingOptions TextOptions(FontFamily font)
        {
            // Every colour setting is parsed again for each new text shape, so it follows the
            // current settings, and a value that cannot be parsed throws here.
            var options = new TextDrawingOptions
            {
                Size = AppConfig.default_text_size,
                Color = ToDrawing((Color)ColorConverter.ConvertFromString(AppConfig.default_text_color)),
                ShowBorder = AppConfig.default_text_border,
                ShowBackground = AppConfig.default_text_background,
                BorderColor = ToDrawing((Color)ColorConverter.ConvertFromString(AppConfig.default_line_color)),
                BackgroundColor = ToDrawing((Color)ColorConverter.ConvertFromString(AppConfig.default_textbackground_color))
            };

            // With no font given, Font keeps whatever default TextDrawingOptions sets.
            if (font != null)
            {
                options.Font = font.Name;
            }

            return options;
        }

        /// <summary>
        /// Copies all four channels unchanged, so a WPF colour of A=128, R=255, G=0, B=0 becomes
        /// the same half-transparent red.
        /// </summary>
        private static System.Drawing.Color ToDrawing(Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
