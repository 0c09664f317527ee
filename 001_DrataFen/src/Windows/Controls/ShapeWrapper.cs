/*
 * Holds one shape's state as left, top, width and height in canvas units. It shows the shape
 * through a Canvas of layered children: the rendered image, a transparent hit area, a text box for
 * text shapes, a delete button, a resize handle and a colour popup. Update sizes text to fit,
 * calls Render and places the tools around the rectangle; Render paints the shape with
 * System.Drawing into a bitmap of physical pixels and shows it as a frozen BitmapSource. A left
 * press on the hit area or the handle selects the shape and captures the mouse. MouseMove then
 * routes to MouseMV until a left release ends the drag or the arrow line.
 */
using DrataFen.Drawings;
using DrataFen.Enums;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SD = System.Drawing;

namespace DrataFen.Windows.Controls
{
    /// <summary>
    /// One annotation on the record window's canvas. The shape is painted with System.Drawing at
    /// the display scaling factor into the bitmap shown here (effect shapes change the part of
    /// Full under them), so what is on screen is what the screen recording captures. Positions are
    /// canvas units; the control itself sits at the canvas origin.
    /// </summary>
    public class ShapeWrapper : UserControl, IDisposable
    {
        /// <summary>
        /// ResizeBR moves only the bottom-right corner; left and top stay fixed.
        /// </summary>
        public enum DragMode { Move, ResizeBR }

        public BaseShape Shape { get; }

        /// <summary>
        /// Full-screen capture that effect shapes cut their area from.
        /// </summary>
        public SD.Image Full { get; set; }

        public bool Resizable { get; }

        /// <summary>
        /// Read by the constructor to decide whether the delete button and resize handle are shown.
        /// </summary>
        public bool hideTools;

        /// <summary>
        /// Its click only raises Deleted; removing the shape is left to the handler.
        /// </summary>
        public readonly Button disposeButton = new Button { Content = "X", Padding = new Thickness(4, 0, 4, 0), Cursor = Cursors.Arrow };

        /// <summary>
        /// Colour choices, shown only while the rectangleLineColor2 popup (right click) is open.
        /// </summary>
        public readonly StackPanel colorsTabs = new StackPanel { Orientation = Orientation.Horizontal, Background = Brushes.White, Visibility = Visibility.Collapsed };

        /// <summary>
        /// With StaysOpen false, a click outside closes it, and its Closed handler collapses
        /// colorsTabs again.
        /// </summary>
        public readonly Popup rectangleLineColor2 = new Popup { StaysOpen = false };

        public event EventHandler Deleted;

        public event EventHandler AddTextboxBelow;

        public event EventHandler ShapeClicked;

        private readonly Canvas root = new Canvas();
        /// <summary>
        /// Not hit-testable, so clicks pass through the painted shape to hitArea; Fill stretches
        /// the physical-pixel bitmap onto its canvas-unit size.
        /// </summary>
        private readonly Image image = new Image { Stretch = Stretch.Fill, IsHitTestVisible = false };
        /// <summary>
        /// A Transparent background, unlike a null one, keeps the whole rectangle clickable in WPF.
        /// </summary>
        private readonly Border hitArea = new Border { Background = Brushes.Transparent, Cursor = Cursors.SizeAll };
        private readonly Border resizeHandle = new Border { Width = 8, Height = 8, Background = Brushes.White, BorderBrush = Brushes.Black, BorderThickness = new Thickness(1), Cursor = Cursors.SizeNWSE };
        private readonly TextBox textBox;
        private readonly double scalingFactor;
        private readonly bool fromEditorWindow;
        /// <summary>
        /// Canvas units; the physical-pixel values are these times scalingFactor.
        /// </summary>
        private double left, top, width, height;
        /// <summary>
        /// Null when no drag is running; MouseMove then ignores moves unless an arrow line is being
        /// drawn.
        /// </summary>
        private DragMode? dragMode;
        /// <summary>
        /// Cursor position minus the shape's corner at drag start, so a move keeps the cursor on
        /// the same spot of the shape.
        /// </summary>
        private Point grab;
        private bool drawingLine;
        /// <summary>
        /// Canvas point of the arrow tip; it stays null until DrawLineStart, and Render only uses
        /// it for TextDrawingWithArrowShape.
        /// </summary>
        private Point? arrowEnd;
        /// <summary>
        /// Set by ArrowLineTo and read by FrameOffset and DrawThingy2, so it has to be current
        /// before those run in Render.
        /// </summary>
        private ArrowPointDirection direction = ArrowPointDirection.Left;

        public ShapeWrapper(SD.Image full, SD.Point location, BaseShape shape, bool resizable, object editor, bool drawOnScreenWindow, bool bigX, bool differentScalingFactors, double scalingFactor, bool fromEditorWindow, bool hideTools = false)
        {
            Full = full;
            Shape = shape;
            Resizable = resizable;
            this.hideTools = hideTools;
            this.scalingFactor = scalingFactor;
            this.fromEditorWindow = fromEditorWindow;
            left = location.X;
            top = location.Y;
            // Shapes start as a 5 by 5 rectangle and step shapes as 30 by 30; text shapes are
            // resized by the Update call at the end.
            width = height = shape is StepDrawingShape ? 30 : 5;

            // Children are added back to front, so later ones (text box, button, handle) sit above
            // the image and the hit area.
            Content = root;
            root.Children.Add(image);
            root.Children.Add(hitArea);
            hitArea.MouseLeftButtonDown += Body_MouseLeftButtonDown;
            // Right click opens the colour popup; the tabs are made visible first because the
            // popup's Closed handler collapses them.
            hitArea.MouseRightButtonUp += (s, e) =>
            {
                colorsTabs.Visibility = Visibility.Visible;
                rectangleLineColor2.IsOpen = true;
                e.Handled = true;
            };

            if (shape is TextDrawingShape text)
            {
                // Typing goes to this box while the rendered text shows through it.
                textBox = new TextBox { Text = text.Text, Background = Brushes.Transparent, Foreground = Brushes.Transparent, CaretBrush = Brushes.Black, BorderThickness = new Thickness(0), AcceptsReturn = true, IsHitTestVisible = false };
                // Each edit copies the text into the shape and calls Update, which measures it
                // again so the box grows or shrinks with the text.
                textBox.TextChanged += (s, e) =>
                {
                    text.Text = textBox.Text;
                    Update(false);
                };
                root.Children.Add(textBox);
            }

            disposeButton.FontSize = bigX ? 16 : 11;
            disposeButton.Visibility = hideTools ? Visibility.Collapsed : Visibility.Visible;
            disposeButton.Click += (s, e) => Deleted?.Invoke(this, EventArgs.Empty);
            root.Children.Add(disposeButton);

            resizeHandle.MouseLeftButtonDown += (s, e) =>
            {
                // Handled keeps the press from bubbling on to the window, as with a body click.
                e.Handled = true;
                // The shape is selected and its text box focused before the resize begins.
                InvokeClick();
                DragStart(s, e, DragMode.ResizeBR, false);
            };
            resizeHandle.Visibility = resizable && !hideTools ? Visibility.Visible : Visibility.Collapsed;
            root.Children.Add(resizeHandle);

            BuildColorsTabs();
            rectangleLineColor2.Child = colorsTabs;
            rectangleLineColor2.PlacementTarget = hitArea;
            rectangleLineColor2.Closed += (s, e) => colorsTabs.Visibility = Visibility.Collapsed;
            root.Children.Add(rectangleLineColor2);

            // Attached to the whole control; while DragStart or DrawLineStart holds mouse capture,
            // moves arrive here even when the cursor is off the shape.
            MouseMove += (s, e) =>
            {
                if (dragMode != null || drawingLine)
                {
                    MouseMV(s, e, false);
                    e.Handled = true;
                }
            };
            // DragStop does nothing when no drag is running, so a release with neither running
            // changes nothing.
            MouseLeftButtonUp += (s, e) =>
            {
                if (drawingLine)
                {
                    DrawLineStop(s, e);
                }
                else
                {
                    DragStop(s, e);
                }
            };

            // First paint and tool layout; without it nothing shows until the first mouse or text
            // event.
            Update(false);
        }

        /// <summary>
        /// The shape's rectangle on screen, in physical pixels.
        /// </summary>
        public SD.Rectangle GetShapeRect()
        {
            // Each value is scaled and truncated, and the rendering margins are not included.
            // Example: left 100, top 40, width 50, height 20 at factor 1.25 give (125, 50, 62,
            // 25).
            return new SD.Rectangle((int)(left * scalingFactor), (int)(top * scalingFactor), (int)(width * scalingFactor), (int)(height * scalingFactor));
        }

        /// <summary>
        /// Offset from the shape's corner to where its text starts, so text can be put under the cursor.
        /// </summary>
        public (int, int) getTopLeft()
        {
            // Example: left 100 with the text box at 106 gives 6 across; shapes without text give
            // (0, 0).
            return textBox == null ? (0, 0) : ((int)Canvas.GetLeft(textBox) - (int)left, (int)Canvas.GetTop(textBox) - (int)top);
        }

        public void Update(SD.Point location, bool invokeClick)
        {
            if (arrowEnd != null)
            {
                // The arrow tip moves by the same delta as the corner, so the arrow keeps its
                // length and angle. Example: a corner moving from (100, 40) to (120, 50) shifts a
                // tip at (300, 80) to (320, 90).
                arrowEnd = arrowEnd.Value + new Vector(location.X - left, location.Y - top);
            }

            left = location.X;
            top = location.Y;
            Update(invokeClick);
        }

        /// <summary>
        /// Sizes text to its content, paints the shape again and lays out the tools around it.
        /// </summary>
        public void Update(bool invokeClick)
        {
            if (Shape is TextDrawingShape text)
            {
                // A 1 by 1 bitmap exists only to get a Graphics for MeasureString.
                using (var bmp = new SD.Bitmap(1, 1))
                using (var g = SD.Graphics.FromImage(bmp))
                using (var font = new SD.Font(text.TextOptions.Font, text.TextOptions.Size + 1, text.TextOptions.Style))
                {
                    // Empty text is measured as one W so an empty box keeps a clickable size; the
                    // font used is one point larger than the shape's.
                    var size = g.MeasureString(string.IsNullOrEmpty(text.Text) ? "W" : text.Text, font);
                    // Padding of 24 across and 12 down is added to the measured text.
                    width = size.Width + 24;
                    height = size.Height + 12;
                    textBox.FontFamily = new FontFamily(font.Name);
                    // Converts points to WPF units of 1/96 inch; a 12 point font gives a FontSize
                    // of 16.
                    textBox.FontSize = font.SizeInPoints * 96 / 72;
                }

                Canvas.SetLeft(textBox, left + 6);
                // Centres a band 1.3 times the font size in the box's height. Example: height 40
                // and FontSize 16 put the box 9.6 below top.
                Canvas.SetTop(textBox, top + (height - textBox.FontSize * 1.3) / 2);
            }

            // Render needs the width and height just measured for text shapes, so it comes after
            // the sizing step.
            Render();

            hitArea.Width = width;
            hitArea.Height = height;
            Canvas.SetLeft(hitArea, left);
            Canvas.SetTop(hitArea, top);
            // The delete button sits just right of the top-right corner; subtracting 4 centres the
            // 8-unit handle on the bottom-right corner.
            Canvas.SetLeft(disposeButton, left + width + 2);
            Canvas.SetTop(disposeButton, top - 2);
            Canvas.SetLeft(resizeHandle, left + width - 4);
            Canvas.SetTop(resizeHandle, top + height - 4);

            if (invokeClick)
            {
                InvokeClick();
            }
        }

        private void Render()
        {
            double s = scalingFactor;
            // Starts as the shape's rectangle in canvas units and is widened below for parts drawn
            // outside it.
            Rect area = new Rect(left, top, width, height);

            if (Shape is TextDrawingWithArrowShape && arrowEnd != null)
            {
                // The arrow tip is added to the area, then a margin of 15 times the scaling factor
                // goes around it; at factor 1.5 that is 22.5 units on each side.
                area.Union(arrowEnd.Value);
                area.Inflate(15 * s, 15 * s);
            }
            else if (Shape is RectangleDrawingShape)
            {
                // The border pen is centred on the edge: the margin keeps its outer half in the bitmap.
                area.Inflate(5, 5);
            }

            // Ceiling and a minimum of 1 keep the bitmap at least the area's size in physical
            // pixels and never zero. Example: an area 60.4 wide at factor 1.25 gives 75.5, so 76.
            int pw = Math.Max(1, (int)Math.Ceiling(area.Width * s));
            int ph = Math.Max(1, (int)Math.Ceiling(area.Height * s));

            using (var bmp = new SD.Bitmap(pw, ph, SD.Imaging.PixelFormat.Format32bppArgb))
            {
                if (Shape is BaseEffectShape effect)
                {
                    if (Full != null)
                    {
                        using (var g = SD.Graphics.FromImage(bmp))
                        {
                            // Copies from Full, which is in physical pixels, the pw by ph block
                            // starting at the shape's scaled corner, so the effect works on what
                            // lies under the shape; without Full the effect gets a blank
                            // transparent bitmap.
                            g.DrawImage(Full, new SD.Rectangle(0, 0, pw, ph), new SD.Rectangle((int)(left * s), (int)(top * s), pw, ph), SD.GraphicsUnit.Pixel);
                        }
                    }

                    effect.ApplyEffect(bmp);
                }
                else
                {
                    using (var g = SD.Graphics.FromImage(bmp))
                    {
                        // The rectangle becomes relative to the bitmap's top-left, still in canvas
                        // units; with the rectangle margin of 5 it starts at (5, 5).
                        Shape.Rectangle = new SD.Rectangle((int)(left - area.X), (int)(top - area.Y), (int)width, (int)height);

                        if (Shape is TextDrawingWithArrowShape textArrow)
                        {
                            if (arrowEnd != null)
                            {
                                // The line is only rebuilt once a tip exists, and its coordinates
                                // are relative to the area's corner.
                                textArrow.ArrowLine = ArrowLineTo(arrowEnd.Value, area.TopLeft, textArrow.ArrowLine);
                            }

                            // DrawRectangle2 moves and grows the frame per direction; this puts the
                            // frame back on the text box.
                            var (dx, dy) = FrameOffset((float)s);
                            Shape.Rectangle = new SD.Rectangle(Shape.Rectangle.X - dx, Shape.Rectangle.Y - dy, (int)width - 3, (int)height - 7);

                            textArrow.DrawThingy2(g, (float)s, direction, 1f, fromEditorWindow);
                        }
                        else if (Shape is RectangleDrawingShape rectangle)
                        {
                            // Drawn at the origin, since DrawText adds the unscaled X and Y to its text.
                            g.TranslateTransform((float)(Shape.Rectangle.X * s), (float)(Shape.Rectangle.Y * s));
                            // After the translate (for example 5 units at factor 1.25 is 6.25
                            // pixels), the rectangle is drawn from the origin.
                            Shape.Rectangle = new SD.Rectangle(0, 0, (int)width, (int)height);
                            rectangle.DrawThingy(g, (float)s);
                        }
                        else
                        {
                            // One unit is taken off the width and height, and the scale transform
                            // lets OnDraw work in canvas units on a physical-pixel bitmap.
                            Shape.Rectangle = new SD.Rectangle(Shape.Rectangle.X, Shape.Rectangle.Y, (int)width - 1, (int)height - 1);
                            g.ScaleTransform((float)s, (float)s);
                            ((DrawingShape)Shape).OnDraw(g);
                        }
                    }
                }

                // bmp is disposed when the using block ends, so the image gets its pixels through
                // ToBitmapSource inside it.
                image.Source = ToBitmapSource(bmp);
            }

            // The image is laid out over the whole area, margins included, in canvas units.
            image.Width = area.Width;
            image.Height = area.Height;
            Canvas.SetLeft(image, area.X);
            Canvas.SetTop(image, area.Y);
            // Non-effect shapes give null, which clears any tooltip.
            ToolTip = (Shape as BaseEffectShape)?.OverlayText;
        }

        /// <summary>
        /// The arrow leaves the side of the text box that faces its end point.
        /// </summary>
        private ArrowLine ArrowLineTo(Point end, Point origin, ArrowLine line)
        {
            Point start;

            // Checked in this order: left of the box, right of it, above it, else bottom, so a tip
            // inside the box's span both ways falls to Bottom. Example: box left 100, width 80 and
            // tip X 50 give Left and a start at the middle of the left edge.
            if (end.X < left)
            {
                direction = ArrowPointDirection.Left;
                start = new Point(left, top + height / 2);
            }
            else if (end.X > left + width)
            {
                direction = ArrowPointDirection.Right;
                start = new Point(left + width, top + height / 2);
            }
            else if (end.Y < top)
            {
                direction = ArrowPointDirection.Top;
                start = new Point(left + width / 2, top);
            }
            else
            {
                direction = ArrowPointDirection.Bottom;
                start = new Point(left + width / 2, top + height);
            }

            // An existing line is reused and updated; a new one is made only when the shape has
            // none yet.
            line = line ?? new ArrowLine();
            // Coordinates are relative to origin, which is the bitmap's top-left in canvas units.
            line.X1 = start.X - origin.X;
            line.Y1 = start.Y - origin.Y;
            line.X2 = end.X - origin.X;
            line.Y2 = end.Y - origin.Y;
            return line;
        }

        /// <summary>
        /// How far TextDrawingWithArrowShape.DrawRectangle2 shifts the frame for the direction.
        /// </summary>
        private (int, int) FrameOffset(float s)
        {
            // Each scaled term is truncated on its own. At factor 1 the start is (10, 2) and Left
            // then gives (6, -8); at factor 1.5 the start is (12, 0) and Right gives (-43, -15).
            int dx = 6 + (int)(4f * s);
            int dy = 6 - (int)(4f * s);

            switch (direction)
            {
                case ArrowPointDirection.Left:
                    dx -= (int)(4f * s);
                    dy -= (int)(10f * s);
                    break;
                case ArrowPointDirection.Top:
                    dx -= (int)(20f * s);
                    dy += (int)(3f * s);
                    break;
                case ArrowPointDirection.Bottom:
                    dx -= (int)(19f * s);
                    dy -= (int)(24f * s);
                    break;
                case ArrowPointDirection.Right:
                    dx -= (int)(37f * s);
                    dy -= (int)(10f * s);
                    break;
            }

            return (dx, dy);
        }

        internal static BitmapSource ToBitmapSource(SD.Bitmap bmp)
        {
            // Locking as Format32bppArgb gives bytes in blue, green, red, alpha order in memory,
            // which matches Bgra32 below.
            var data = bmp.LockBits(new SD.Rectangle(0, 0, bmp.Width, bmp.Height), SD.Imaging.ImageLockMode.ReadOnly, SD.Imaging.PixelFormat.Format32bppArgb);

            try
            {
                // At 96 DPI one bitmap pixel is one WPF unit, and the Image's Width and Height
                // then set the shown size; the buffer length is stride times height.
                var source = BitmapSource.Create(bmp.Width, bmp.Height, 96, 96, PixelFormats.Bgra32, null, data.Scan0, data.Stride * bmp.Height, data.Stride);
                // Frozen, so the source is read-only and can be used from other threads.
                source.Freeze();
                return source;
            }
            finally
            {
                // Unlocked in finally, so the bits are released even when Create throws.
                bmp.UnlockBits(data);
            }
        }

        private void BuildColorsTabs()
        {
            // Seven fixed colours; each swatch's handler keeps its own colour from the loop.
            foreach (var color in new[] { Colors.Red, Colors.Orange, Colors.Yellow, Colors.LimeGreen, Colors.DodgerBlue, Colors.Black, Colors.White })
            {
                var swatch = new Button { Width = 20, Height = 20, Margin = new Thickness(2), Background = new SolidColorBrush(color) };
                swatch.Click += (s, e) =>
                {
                    // The WPF colour is converted to System.Drawing channel by channel, then the
                    // popup closes.
                    SetColor(SD.Color.FromArgb(color.A, color.R, color.G, color.B));
                    rectangleLineColor2.IsOpen = false;
                };
                colorsTabs.Children.Add(swatch);
            }

            // T closes the popup and asks the owner, through AddTextboxBelow, to add a text box.
            var below = new Button { Content = "T", Margin = new Thickness(2), Padding = new Thickness(4, 0, 4, 0) };
            below.Click += (s, e) =>
            {
                rectangleLineColor2.IsOpen = false;
                AddTextboxBelow?.Invoke(this, EventArgs.Empty);
            };
            colorsTabs.Children.Add(below);
        }

        private void SetColor(SD.Color color)
        {
            // The first matching case wins, so the order decides which property changes on a shape
            // that matches more than one case; shapes matching none keep their colours but are
            // still repainted.
            switch (Shape)
            {
                case TextDrawingWithArrowShape textArrow: textArrow.TextOptions.BorderColor = color; break;
                case TextDrawingShape text: text.TextOptions.Color = color; break;
                case SolidRectangleDrawingShape solid: solid.FillColor = color; break;
                case StepDrawingShape step: step.FillColor = color; break;
                case DrawingShape drawing: drawing.BorderColor = color; break;
            }

            Update(false);
        }

        /// <summary>
        /// Selects the shape: the window shows only this shape's tools, and typing edits its text.
        /// </summary>
        public void InvokeClick()
        {
            // The event is raised first, then the text box (text shapes only) takes focus with the
            // caret after the last character.
            ShapeClicked?.Invoke(this, EventArgs.Empty);
            textBox?.Focus();
            textBox?.Select(textBox.Text.Length, 0);
        }

        private void Body_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled, so the window does not place a new shape on this click.
            e.Handled = true;
            InvokeClick();
            DragStart(sender, e, DragMode.Move, false);
        }

        public void ShowHideResizeTools(bool show)
        {
            // The handle shows only when asked and the shape is Resizable, whatever hideTools was.
            resizeHandle.Visibility = show && Resizable ? Visibility.Visible : Visibility.Collapsed;
        }

        public void DragStart(object s, MouseButtonEventArgs e, DragMode mode, bool fromPlacement)
        {
            dragMode = mode;
            // The control sits at the canvas origin, so its own mouse position is in canvas units
            // like left and top.
            Point p = Mouse.GetPosition(this);
            grab = new Point(p.X - left, p.Y - top);
            // Capture keeps moves and the release coming here when the cursor leaves the shape.
            CaptureMouse();
        }

        public void DragStop(object s, MouseButtonEventArgs e)
        {
            if (dragMode != null)
            {
                dragMode = null;
                ReleaseMouseCapture();
                // Repaints once more when the drag ends, after the last move.
                Update(false);
            }
        }

        /// <summary>
        /// Follows the mouse: the arrow end while its line is drawn, else the move or the resize.
        /// </summary>
        public void MouseMV(object s, MouseEventArgs e, bool fromPlacement)
        {
            Point p = Mouse.GetPosition(this);

            // Arrow drawing takes precedence over any drag; it only repaints and leaves the tools
            // where they are.
            if (drawingLine)
            {
                arrowEnd = p;
                Render();
            }
            else if (dragMode == DragMode.ResizeBR)
            {
                // The corner follows the cursor, but neither side goes below 5 units.
                width = Math.Max(5, p.X - left);
                height = Math.Max(5, p.Y - top);
                Update(false);
            }
            else if (dragMode == DragMode.Move)
            {
                // SD.Point truncates, so the corner lands on whole canvas units.
                Update(new SD.Point((int)(p.X - grab.X), (int)(p.Y - grab.Y)), false);
            }
        }

        public void DrawLineStart(object s, MouseButtonEventArgs e)
        {
            drawingLine = true;
            // The tip starts at the cursor; MouseMV moves it while capture is held.
            arrowEnd = Mouse.GetPosition(this);
            CaptureMouse();
        }

        public void DrawLineStop(object s, MouseButtonEventArgs e)
        {
            if (drawingLine)
            {
                drawingLine = false;
                ReleaseMouseCapture();
                // Unlike the Render in MouseMV, Update also lays the tools out again once the line
                // ends.
                Update(false);
            }
        }

        public void Dispose()
        {
            // Closes the popup and drops the image source; the event handlers stay attached.
            rectangleLineColor2.IsOpen = false;
            image.Source = null;
        }
    }
}
