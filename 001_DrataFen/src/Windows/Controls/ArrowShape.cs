/*
 * Shows an ArrowDrawingShape as an editable arrow. Start and end points are kept in WPF units, and
 * each change redraws the shape into a bitmap sized to the arrow plus a margin. A press on the
 * transparent hit line starts a move, and a press on the end handle starts re-aiming. The mouse is
 * captured until button-up, and each move updates the points and calls Render. Tool bar events are
 * passed on: deleted becomes Deleted, addTextboxBelow becomes AddTextboxBelow, and updated
 * triggers Render.
 */
using DrataFen.Drawings;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using SD = System.Drawing;

namespace DrataFen.Windows.Controls
{
    /// <summary>
    /// An arrow on the record window's canvas, painted with System.Drawing at the display scaling
    /// factor like ShapeWrapper. Drag the line to move it, the end handle to point it elsewhere.
    /// </summary>
    public class ArrowShape : UserControl, IDisposable
    {
        /// <summary>
        /// Move shifts both ends by the mouse delta. ResizeBR moves only the end point to the
        /// cursor.
        /// </summary>
        public enum DragMode { Move, ResizeBR }

        public ArrowDrawingShape Shape { get; }

        public SD.Image Full { get; set; }

        /// <summary>
        /// When true, no tool bar is created and the end handle stays collapsed.
        /// </summary>
        public bool hideTools;

        public bool ToolBarHiddenManually { get; set; }

        public ArrowActions ArrowActions { get; set; }

        public event EventHandler Deleted;

        public event EventHandler AddTextboxBelow;

        public event EventHandler ShapeClicked;

        private readonly Canvas root = new Canvas();
        /// <summary>
        /// Not hit-testable, so presses pass through the painted bitmap to the hit line and the
        /// handle.
        /// </summary>
        private readonly Image image = new Image { Stretch = Stretch.Fill, IsHitTestVisible = false };
        /// <summary>
        /// A transparent brush still takes hits in WPF, so this wide invisible stroke gives the
        /// thin arrow a 14-unit grab band.
        /// </summary>
        private readonly Line hitLine = new Line { Stroke = Brushes.Transparent, StrokeThickness = 14, Cursor = Cursors.SizeAll };
        private readonly Ellipse endHandle = new Ellipse { Width = 10, Height = 10, Fill = Brushes.White, Stroke = Brushes.Black, Cursor = Cursors.Cross };
        private readonly double scalingFactor;
        private Point start, end;
        private DragMode? dragMode;
        /// <summary>
        /// The mouse position at the previous move step. Moves apply the difference from it and
        /// then replace it.
        /// </summary>
        private Point grab;

        public ArrowShape(SD.Image full, SD.Point location, ArrowDrawingShape shape, bool resizable, object editor, bool drawOnScreenWindow, bool bigX, bool differentScalingFactors, double scalingFactor, bool fromEditorWindow, bool hideTools = false)
        {
            Full = full;
            Shape = shape;
            this.hideTools = hideTools;
            this.scalingFactor = scalingFactor;
            // Both ends start at location, so a new arrow has zero length until its end is
            // dragged.
            start = end = new Point(location.X, location.Y);

            Content = root;
            root.Children.Add(image);
            root.Children.Add(hitLine);
            root.Children.Add(endHandle);
            // Handled stops the press from bubbling further. The click is reported before the drag
            // begins.
            hitLine.MouseLeftButtonDown += (s, e) => { e.Handled = true; InvokeClick(); DragStart(s, e, DragMode.Move, false); };
            endHandle.MouseLeftButtonDown += (s, e) => { e.Handled = true; InvokeClick(); DragStart(s, e, DragMode.ResizeBR, false); };
            // Moves are acted on only during a drag. Capture keeps them arriving when the cursor
            // leaves the thin line.
            MouseMove += (s, e) => { if (dragMode != null) { MouseMV(s, e); e.Handled = true; } };
            MouseLeftButtonUp += (s, e) => DragStop(s, e);

            if (!hideTools)
            {
                // The tool bar is given the same shape object, so its colour buttons change what
                // Render draws.
                ArrowActions = new ArrowActions(shape, ToolBarHiddenManually);
                ArrowActions.deleted += ArrowActions_deleted;
                ArrowActions.updated += ArrowActions_updated;
                ArrowActions.addTextboxBelow += ArrowActions_addTextboxBelow;
                PlaceActions();
            }

            ShowHideResizeTools(!hideTools);
            Render();
        }

        /// <summary>
        /// Puts the tool bar on the canvas, by the start of the arrow.
        /// </summary>
        public void PlaceActions()
        {
            // Render calls this on every redraw, and adding an element that is already a child
            // throws, hence the check.
            if (!root.Children.Contains(ArrowActions))
            {
                root.Children.Add(ArrowActions);
            }

            Canvas.SetLeft(ArrowActions, start.X - 10);
            // The bar sits 30 units above the start point unless the arrow points upward, where it
            // goes 8 below. For example, start Y 100 and end Y 50 give top 108.
            Canvas.SetTop(ArrowActions, start.Y + (end.Y < start.Y ? 8 : -30));
        }

        public void ArrowActions_deleted(object sender, EventArgs e)
        {
            Deleted?.Invoke(this, EventArgs.Empty);
        }

        public void ArrowActions_updated(object sender, EventArgs e)
        {
            Render();
        }

        public void ArrowActions_addTextboxBelow(object sender, EventArgs e)
        {
            AddTextboxBelow?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The arrow's bounding box on screen, in physical pixels.
        /// </summary>
        public SD.Rectangle GetShapeRect()
        {
            // Rect normalises the two points, so direction does not matter. For start (100,50),
            // end (40,80) and factor 1.5 the result is X 60, Y 75, W 90, H 45, truncated to int.
            Rect r = new Rect(start, end);
            return new SD.Rectangle((int)(r.X * scalingFactor), (int)(r.Y * scalingFactor), (int)(r.Width * scalingFactor), (int)(r.Height * scalingFactor));
        }

        private void Render()
        {
            double s = scalingFactor;
            Rect area = new Rect(start, end);
            // A margin of BorderSize × 4 + 10 on every side, for example 18 for a border of 2,
            // gives room around the endpoints for what OnDraw paints.
            area.Inflate(Shape.BorderSize * 4 + 10, Shape.BorderSize * 4 + 10);

            // The bitmap is in physical pixels, rounded up, while area stays in WPF units.
            using (var bmp = new SD.Bitmap((int)Math.Ceiling(area.Width * s), (int)Math.Ceiling(area.Height * s), SD.Imaging.PixelFormat.Format32bppArgb))
            using (var g = SD.Graphics.FromImage(bmp))
            {
                // Endpoints are made relative to the bitmap's top-left in WPF units. The scale
                // transform below then maps them to pixels.
                Shape.StartPosition = new SD.Point((int)(start.X - area.X), (int)(start.Y - area.Y));
                Shape.EndPosition = new SD.Point((int)(end.X - area.X), (int)(end.Y - area.Y));
                g.ScaleTransform((float)s, (float)s);
                Shape.OnDraw(g);
                image.Source = ShapeWrapper.ToBitmapSource(bmp);
            }

            // The image is laid out at the logical size, and Stretch.Fill fits the bitmap with s
            // times as many pixels back into it.
            image.Width = area.Width;
            image.Height = area.Height;
            Canvas.SetLeft(image, area.X);
            Canvas.SetTop(image, area.Y);
            hitLine.X1 = start.X;
            hitLine.Y1 = start.Y;
            hitLine.X2 = end.X;
            hitLine.Y2 = end.Y;
            // The 10 × 10 handle is offset by half its size so it centres on the end point.
            Canvas.SetLeft(endHandle, end.X - 5);
            Canvas.SetTop(endHandle, end.Y - 5);

            // Null when hideTools was set, and then there is no bar to reposition.
            if (ArrowActions != null)
            {
                PlaceActions();
            }
        }

        public void InvokeClick()
        {
            ShapeClicked?.Invoke(this, EventArgs.Empty);
        }

        public void ShowHideResizeTools(bool show)
        {
            endHandle.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public void DragStart(object s, MouseButtonEventArgs e, DragMode mode, bool fromPlacement)
        {
            dragMode = mode;
            grab = Mouse.GetPosition(this);
            // Capture sends the following moves and the button-up to this control until DragStop
            // releases it.
            CaptureMouse();
        }

        public void DragStop(object s, MouseButtonEventArgs e)
        {
            // Button-up without an active drag does nothing, so capture is released only when it
            // was taken.
            if (dragMode != null)
            {
                dragMode = null;
                ReleaseMouseCapture();
            }
        }

        private void MouseMV(object s, MouseEventArgs e)
        {
            Point p = Mouse.GetPosition(this);

            if (dragMode == DragMode.ResizeBR)
            {
                // Only the end follows the cursor; the start stays where it was.
                end = p;
            }
            else
            {
                // Incremental delta since the last step, so the arrow keeps the offset between
                // cursor and line from where it was grabbed.
                Vector delta = p - grab;
                start += delta;
                end += delta;
                grab = p;
            }

            // Every mouse move rebuilds the whole bitmap.
            Render();
        }

        public void Dispose()
        {
            // Drops the image's reference to the last rendered bitmap; Full and Shape are left
            // untouched.
            image.Source = null;
        }
    }
}
