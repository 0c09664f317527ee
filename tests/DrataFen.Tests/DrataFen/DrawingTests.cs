/*
 * Paints drawing shapes onto a white 400 × 300 bitmap and judges the result by counting pixels.
 * Draw creates and clears the bitmap and hands its Graphics to the shape, while Changed,
 * ChangedOutside and Count scan the finished bitmap by exact ARGB comparison. The tests assert
 * that the colours set by Options appear in large enough amounts and that nothing is painted
 * outside a bounding rectangle. FramedTextDrawingTests repeats a framed draw inside a separate
 * AppDomain with its own exe config and XDG_DATA_HOME, and FramedTextRunner calls the static
 * helpers of DrawingTests from inside that domain.
 */
using DrataFen.Drawings;
using DrataFen.Enums;
using System;
using System.Drawing;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace DrataFen.Tests
{
    /// <summary>
    /// The text, outline, text-with-arrow and highlight shapes painting onto a real System.Drawing
    /// bitmap (libgdiplus under Mono). Each draw starts on a white 400 × 300 bitmap.
    /// </summary>
    public class DrawingTests
    {
        /// <summary>
        /// Serves both as the colour Draw clears to and as the value Changed compares against, so
        /// only an exactly white pixel counts as untouched.
        /// </summary>
        private static readonly Color Background = Color.White;

        /// <summary>
        /// The Graphics is disposed before the bitmap is returned, but the bitmap itself is not, so
        /// every caller owns it and wraps it in using.
        /// </summary>
        internal static Bitmap Draw(Action<Graphics> draw)
        {
            var bmp = new Bitmap(400, 300);

            using (var g = Graphics.FromImage(bmp))
            {
                // After this clear every pixel equals Background, so any pixel that differs
                // afterwards was painted by draw.
                g.Clear(Background);
                draw(g);
            }

            return bmp;
        }

        /// <summary>
        /// Pixels in the area that are no longer the background.
        /// </summary>
        internal static int Changed(Bitmap bmp, Rectangle area)
        {
            // Clips the area to the bitmap so GetPixel is never asked for a pixel off the image;
            // Rectangle is a struct, so only this local copy changes, and an area with no overlap
            // becomes empty and yields 0.
            area.Intersect(new Rectangle(0, 0, bmp.Width, bmp.Height));
            int changed = 0;

            // Bottom and Right are exclusive, so a 6 × 6 area checks exactly 36 pixels.
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if (bmp.GetPixel(x, y).ToArgb() != Background.ToArgb())
                        changed++;

            return changed;
        }

        /// <summary>
        /// Because Changed clips the area first, the subtraction cannot go negative even for an
        /// area reaching past the bitmap, such as Inflate((50, 50, 300, 100), 10, 10) = (40, 40,
        /// 320, 120).
        /// </summary>
        internal static int ChangedOutside(Bitmap bmp, Rectangle area)
        {
            return Changed(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height)) - Changed(bmp, area);
        }

        /// <summary>
        /// Counts only exact ARGB matches, so anti-aliased edge pixels blended with white or
        /// another colour are left out, which is why the tests use lower bounds.
        /// </summary>
        internal static int Count(Bitmap bmp, Color color)
        {
            int count = 0;

            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    if (bmp.GetPixel(x, y).ToArgb() == color.ToArgb())
                        count++;

            return count;
        }

        /// <summary>
        /// frame switches border and background on or off together: Options(true) gives yellow fill
        /// and a red border around black text, and Options(false) gives black text alone.
        /// </summary>
        internal static TextDrawingOptions Options(bool frame) => new TextDrawingOptions
        {
            Size = 14,
            Color = Color.Black,
            ShowBorder = frame,
            ShowBackground = frame,
            BorderColor = Color.Red,
            BackgroundColor = Color.Yellow
        };

        [Fact]
        public void TextShape_OnDraw_PaintsFrameAndTextInsideItsRectangle()
        {
            var rect = new Rectangle(100, 100, 150, 40);
            var shape = new TextDrawingShape { Text = "Hello", TextOptions = Options(true), Rectangle = rect, BorderColor = Color.Red, BorderSize = 2, FillColor = Color.Yellow };

            using (var bmp = Draw(shape.OnDraw))
            {
                // More than half of the 150 × 40 = 6000 pixels, over 3000, must be yellow fill.
                Assert.True(Count(bmp, Color.Yellow) > 150 * 40 / 2);
                // 2 × (150 + 40) = 380 red pixels is half of what a 2-wide border of about 760
                // pixels covers, which leaves room for blended corners and edges.
                Assert.True(Count(bmp, Color.Red) > 2 * (150 + 40));
                Assert.True(Count(bmp, Color.Black) > 0);
                // Inflating by the border size 2 lets the stroke spill outward from the rectangle
                // edge, but nothing may go further.
                Assert.Equal(0, ChangedOutside(bmp, Rectangle.Inflate(rect, 2, 2)));
            }
        }

        [Fact]
        public void TextShape_DrawThingy_WithoutFrame_PaintsOnlyTheTextScaled()
        {
            var shape = new TextDrawingShape { Text = "Hello", TextOptions = Options(false), Rectangle = new Rectangle(0, 0, 150, 40) };

            using (var bmp = Draw(g => shape.DrawThingy(g, 2f)))
            {
                // Options(false) turns both fill and border off, so neither yellow nor red may
                // appear anywhere.
                Assert.Equal(0, Count(bmp, Color.Yellow));
                Assert.Equal(0, Count(bmp, Color.Red));
                // Centred in the rectangle scaled to 300 × 80, the text reaches below the unscaled 40.
                Assert.True(Changed(bmp, new Rectangle(0, 40, 300, 40)) > 0);
                // The rectangle scaled by 2 to (0, 0, 300, 80) must bound everything painted.
                Assert.Equal(0, ChangedOutside(bmp, new Rectangle(0, 0, 300, 80)));
            }
        }

        [Theory]
        [InlineData("", 150, 40)]
        [InlineData("Hello", 150, 10)]
        public void TextShape_EmptyTextOrBoxOfTenPixels_DrawsNoText(string text, int width, int height)
        {
            // One case has empty text, the other "Hello" at size 14 in a box only 10 pixels high;
            // the test expects both to leave every pixel white.
            var shape = new TextDrawingShape { Text = text, TextOptions = Options(false), Rectangle = new Rectangle(100, 100, width, height) };

            using (var bmp = Draw(g => shape.DrawThingy(g, 1f)))
            {
                Assert.Equal(0, Changed(bmp, new Rectangle(0, 0, 400, 300)));
            }
        }

        [Fact]
        public void OutlineShape_OnDraw_StrokesBorderAndShadowAroundTheFilledText()
        {
            var rect = new Rectangle(50, 50, 300, 100);
            var options = Options(false);
            // Both shapes share this options object, so their yellow size-40 text is identical and
            // they differ only in border and shadow.
            options.Size = 40;
            options.Color = Color.Yellow;
            var plain = new TextOutlineDrawingShape { Text = "Hi", TextOptions = options, Rectangle = rect };
            var outlined = new TextOutlineDrawingShape { Text = "Hi", TextOptions = options, Rectangle = rect, BorderColor = Color.Blue, BorderSize = 4, Shadow = true, ShadowColor = Color.Red, ShadowOffset = new Point(6, 6) };

            using (var bmpPlain = Draw(plain.OnDraw))
            using (var bmpOutlined = Draw(outlined.OnDraw))
            {
                Assert.True(Count(bmpPlain, Color.Yellow) > 100);
                // With no BorderColor or BorderSize the plain shape paints no blue, so the blue in
                // the outlined bitmap comes from its border.
                Assert.Equal(0, Count(bmpPlain, Color.Blue));
                Assert.True(Count(bmpOutlined, Color.Blue) > 100);
                // Red can come only from the shadow, since the text is yellow and the border blue.
                Assert.True(Count(bmpOutlined, Color.Red) > 50);
                // A 10-pixel margin covers the (6, 6) shadow offset plus the outer part of the
                // 4-wide border.
                Assert.Equal(0, ChangedOutside(bmpOutlined, Rectangle.Inflate(rect, 10, 10)));
            }
        }

        /// <summary>
        /// The box is at (150, 120, 100 × 40); the arrow leaves it at the side named by the
        /// direction and ends 60 further out.
        /// </summary>
        [Theory]
        [InlineData(ArrowPointDirection.Left, 150, 140, 90, 140)]
        [InlineData(ArrowPointDirection.Top, 200, 120, 200, 60)]
        [InlineData(ArrowPointDirection.Right, 250, 140, 310, 140)]
        [InlineData(ArrowPointDirection.Bottom, 200, 160, 200, 220)]
        public void TextWithArrowShape_DrawThingy2_PaintsFrameTextAndArrowForEachDirection(ArrowPointDirection direction, int x1, int y1, int x2, int y2)
        {
            var box = new Rectangle(150, 120, 100, 40);
            var shape = new TextDrawingWithArrowShape
            {
                Text = "Hello",
                TextOptions = Options(true),
                Rectangle = box,
                ArrowLine = new ArrowLine { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, StrokeThickness = 3 }
            };

            using (var bmp = Draw(g => shape.DrawThingy2(g, 1f, direction)))
            {
                // More than half of the 100 × 40 = 4000 box pixels must be yellow fill.
                Assert.True(Count(bmp, Color.Yellow) > 100 * 40 / 2);
                Assert.True(Count(bmp, Color.Black) > 0);

                // The middle of the line lies outside the frame, so only the arrow can paint it.
                Assert.True(Changed(bmp, new Rectangle((x1 + x2) / 2 - 3, (y1 + y2) / 2 - 3, 6, 6)) > 0);

                // Frame, text and arrow stay near the box and the line (the frame is nudged per direction).
                var near = Rectangle.Union(Rectangle.Inflate(box, 45, 45), Rectangle.FromLTRB(Math.Min(x1, x2) - 10, Math.Min(y1, y2) - 10, Math.Max(x1, x2) + 10, Math.Max(y1, y2) + 10));
                // For Left: the box inflated by 45 is (105, 75)-(295, 205), the line's hull plus
                // 10 is (80, 130)-(160, 150), and their union (80, 75)-(295, 205) must hold every
                // painted pixel.
                Assert.Equal(0, ChangedOutside(bmp, near));
            }
        }

        [Fact]
        public void TextWithArrowShape_DrawnOutsideTheEditorAfterADrawFromIt_UsesThePlainFontSize()
        {
            // A local factory gives identical shapes, so a fresh one serves as the reference for
            // one that was already drawn in editor mode.
            TextDrawingWithArrowShape Shape() => new TextDrawingWithArrowShape
            {
                Text = "Hello",
                TextOptions = Options(false),
                Rectangle = new Rectangle(150, 120, 100, 40),
                ArrowLine = new ArrowLine { X1 = 150, Y1 = 140, X2 = 90, Y2 = 140, StrokeThickness = 3 }
            };
            var shape = Shape();

            // The editor shrinks the font by 2 / 0.5, from 15 to 11.
            using (Draw(g => shape.DrawThingy2(g, 1f, ArrowPointDirection.Left, 0.5f, true)))
            using (var again = Draw(g => shape.DrawThingy2(g, 1f, ArrowPointDirection.Left)))
            using (var fresh = Draw(g => Shape().DrawThingy2(g, 1f, ArrowPointDirection.Left)))
            {
                // Equal counts of changed pixels show that the editor-mode draw left nothing on
                // the shape that changes a later plain draw.
                Assert.Equal(Changed(fresh, new Rectangle(0, 0, 400, 300)), Changed(again, new Rectangle(0, 0, 400, 300)));
            }
        }

        [Fact]
        public void TextWithArrowShape_WithoutArrowLine_DrawsNothing()
        {
            var shape = new TextDrawingWithArrowShape { Text = "Hello", TextOptions = Options(true), Rectangle = new Rectangle(150, 120, 100, 40) };

            using (var bmp = Draw(g => shape.DrawThingy2(g, 1f, ArrowPointDirection.Left)))
            {
                // Without an ArrowLine nothing is painted at all, not even the frame and fill that
                // Options(true) asks for.
                Assert.Equal(0, Changed(bmp, new Rectangle(0, 0, 400, 300)));
            }
        }

        [Fact]
        public void HighlightShape_ApplyEffect_TintsLightPixelsAndKeepsDarkOnes()
        {
            var shape = new HighlightEffectShape { Strength = 100 };

            // The left 200 columns turn black and the right half stays white.
            using (var bmp = Draw(g => g.FillRectangle(Brushes.Black, 0, 0, 200, 300)))
            {
                shape.ApplyEffect(bmp);

                // At strength 100 a white pixel becomes exactly yellow.
                Assert.Equal(Color.Yellow.ToArgb(), bmp.GetPixel(300, 150).ToArgb());
                // A black pixel stays exactly black.
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(100, 150).ToArgb());
            }
        }
    }

    /// <summary>
    /// A framed text shape reads its border width from AppConfig.default_line_width, so it is drawn
    /// in its own AppDomain whose exe config and Ext.config lie in a temp folder (like
    /// AppConfigTests, whose collection it shares because XDG_DATA_HOME is process-wide).
    /// </summary>
    [Collection(nameof(AppConfigTests))]
    public class FramedTextDrawingTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID gives every test instance its own folder, so config files are never shared
        /// between runs.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "DrataFenDrawing" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved before the constructor overrides it, so Dispose can put back the earlier value,
        /// and a null value removes the variable again.
        /// </summary>
        private readonly string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly AppDomain domain;

        public FramedTextDrawingTests()
        {
            Directory.CreateDirectory(folder);
            string exeConfig = Path.Combine(folder, "DrataFen.exe.config");
            // The only setting written is default_line_width = 5, which the framed draw must pick
            // up as its border width.
            new XDocument(new XElement("configuration", new XElement("appSettings",
                new XElement("add", new XAttribute("key", "default_line_width"), new XAttribute("value", "5"))))).Save(exeConfig);

            // Set before the domain is created, so code running there sees the temporary data
            // folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "LocalAppData"));
            // ApplicationBase lets the new domain load the test and program assemblies from the
            // test directory, while ConfigurationFile replaces its exe config with the temporary
            // one.
            domain = AppDomain.CreateDomain("FramedTextDrawingTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = exeConfig });
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            // The domain is unloaded before its folder is deleted, the reverse of the order of
            // creation.
            AppDomain.Unload(domain);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TextShape_DrawThingy_WithFrame_ScalesTheFrameWithTheConfiguredBorderWidth()
        {
            // Since FramedTextRunner derives from MarshalByRefObject, this returns a proxy, and
            // every call on it runs in the other domain with that domain's config.
            var runner = (FramedTextRunner)domain.CreateInstanceAndUnwrap(typeof(FramedTextRunner).Assembly.FullName, typeof(FramedTextRunner).FullName);
            // Never touch a real user's settings (Windows ignores XDG_DATA_HOME).
            Assert.StartsWith(folder, runner.ExtConfigPoint);

            // Rectangle (0, 0, 150, 40) at factor 2 fills (0, 0, 300, 80). The red border is 5 wide,
            // 3 of it inside the bitmap at the top and left: about 8 × (300 + 80) pixels, where a
            // border 3 wide would give 5 ×.
            int[] result = runner.Draw();

            // Over 250 × 60 = 15000 of the 300 × 80 = 24000 pixels of the scaled area must be
            // yellow.
            Assert.True(result[0] > 250 * 60);
            // 7 × 380 = 2660 red pixels lies above the roughly 5 × 380 a 3-wide border would give,
            // so passing requires the configured width 5.
            Assert.True(result[1] > 7 * (300 + 80));
            // No pixel may be changed outside the area the runner checks.
            Assert.Equal(0, result[2]);
        }
    }

    public class FramedTextRunner : MarshalByRefObject
    {
        /// <summary>
        /// Read by reflection inside this domain, so it returns the value AppConfig derived there
        /// under the temporary XDG_DATA_HOME; the true argument makes GetType throw when the type
        /// is missing.
        /// </summary>
        public string ExtConfigPoint => (string)Type.GetType("DrataFen.Config.AppConfig, DrataFen", true).GetField("ExtConfigPoint").GetValue(null);

        /// <summary>
        /// Yellow pixels, red pixels, changed pixels outside the scaled rectangle.
        /// </summary>
        public int[] Draw()
        {
            var shape = new TextDrawingShape { Text = "Hello", TextOptions = DrawingTests.Options(true), Rectangle = new Rectangle(0, 0, 150, 40) };

            using (var bmp = DrawingTests.Draw(g => shape.DrawThingy(g, 2f)))
            {
                // The 303 × 83 area leaves room for the 5-wide border to reach 3 pixels past the
                // scaled 300 × 80; only the three counts cross the domain boundary, and the bitmap
                // stays here.
                return new[] { DrawingTests.Count(bmp, Color.Yellow), DrawingTests.Count(bmp, Color.Red), DrawingTests.ChangedOutside(bmp, new Rectangle(0, 0, 303, 83)) };
            }
        }
    }
}
