/*
 * Puts an InkCanvas at offset on the parent canvas, sized to rect, and runs it in one of two modes
 * chosen by whether a strokes dictionary is passed. Without one, the canvas takes ink: each
 * finished stroke is turned into physical pixels by ToScreen and recorded in Shape.positions with
 * the shape's border colour, and in the strokes dictionary with colour and size. With one, those
 * strokes are put back on the canvas and into Shape.positions, and the canvas erases whole
 * strokes. Each erased stroke leaves the dictionary, and Deleted fires when none remain.
 */
using DrataFen.Drawings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using SD = System.Drawing;

namespace DrataFen.Windows.Controls
{
    /// <summary>
    /// A pen layer over the recorded region. Strokes drawn on drawingCanvas are kept in Shape
    /// (positions) and in strokes, in screen pixels. Built with strokes, the layer holds those
    /// strokes and erases whole strokes instead of drawing; it raises Deleted once it is empty.
    /// </summary>
    public class FreehandShape : UserControl, IDisposable
    {
        public FreehandDrawingShape Shape { get; }

        public SD.Image Full { get; set; }

        public readonly InkCanvas drawingCanvas = new InkCanvas { Background = Brushes.Transparent };

        /// <summary>
        /// Maps each Stroke object to its points in physical screen pixels and a pair of border
        /// colour and border size. When strokes are passed in, this is that same dictionary object,
        /// so the caller sees erased strokes disappear from it.
        /// </summary>
        public readonly Dictionary<Stroke, KeyValuePair<IReadOnlyList<SD.Point>, KeyValuePair<SD.Color, int>>> strokes;

        public event EventHandler Deleted;

        private readonly SD.Point offset;
        private readonly double scalingFactor;

        public FreehandShape(SD.Image full, System.Windows.Shapes.Rectangle rect, SD.Point offset, FreehandDrawingShape shape, bool resizable, object editor = null, bool drawOnScreenWindow = false, bool bigX = false, bool differentScalingFactors = false, double scalingFactor = 1, bool fromEditorWindow = false, Dictionary<Stroke, KeyValuePair<IReadOnlyList<SD.Point>, KeyValuePair<SD.Color, int>>> strokes = null)
        {
            Full = full;
            Shape = shape;
            this.offset = offset;
            this.scalingFactor = scalingFactor;
            this.strokes = strokes ?? new Dictionary<Stroke, KeyValuePair<IReadOnlyList<SD.Point>, KeyValuePair<SD.Color, int>>>();

            drawingCanvas.Width = rect.Width;
            drawingCanvas.Height = rect.Height;
            // Stylus points are relative to the ink canvas, so ToScreen adds offset back to get
            // the position on the parent canvas.
            Canvas.SetLeft(this, offset.X);
            Canvas.SetTop(this, offset.Y);
            // Pen colour and width are read from the shape only here; each stroke's recorded
            // colour is whatever Shape.BorderColor holds when that stroke ends.
            drawingCanvas.DefaultDrawingAttributes = new DrawingAttributes
            {
                Color = Color.FromArgb(shape.BorderColor.A, shape.BorderColor.R, shape.BorderColor.G, shape.BorderColor.B),
                Width = shape.BorderSize,
                Height = shape.BorderSize,
                FitToCurve = true
            };
            Content = drawingCanvas;

            // Tests the parameter, not the field, which was given a dictionary above and is never
            // null here.
            if (strokes == null)
            {
                drawingCanvas.EditingMode = InkCanvasEditingMode.Ink;
                drawingCanvas.StrokeCollected += (s, e) =>
                {
                    var points = ToScreen(e.Stroke);
                    Shape.positions.Add(new KeyValuePair<IReadOnlyList<SD.Point>, SD.Color>(points, Shape.BorderColor));
                    this.strokes[e.Stroke] = new KeyValuePair<IReadOnlyList<SD.Point>, KeyValuePair<SD.Color, int>>(points, new KeyValuePair<SD.Color, int>(Shape.BorderColor, Shape.BorderSize));
                };
            }
            else
            {
                foreach (var stroke in strokes)
                {
                    drawingCanvas.Strokes.Add(stroke.Key);
                    Shape.positions.Add(new KeyValuePair<IReadOnlyList<SD.Point>, SD.Color>(stroke.Value.Key, stroke.Value.Value.Key));
                }

                drawingCanvas.EditingMode = InkCanvasEditingMode.EraseByStroke;
                drawingCanvas.Strokes.StrokesChanged += (s, e) =>
                {
                    foreach (var stroke in e.Removed)
                    {
                        this.strokes.Remove(stroke);
                    }

                    // Checked after every change; the count only reaches zero when the last stroke
                    // is erased, and then the owner is told.
                    if (drawingCanvas.Strokes.Count == 0)
                    {
                        Deleted?.Invoke(this, EventArgs.Empty);
                    }
                };
            }
        }

        /// <summary>
        /// Stroke points in physical screen pixels.
        /// </summary>
        private IReadOnlyList<SD.Point> ToScreen(Stroke stroke)
        {
            // Adds the offset to get parent-canvas units, multiplies by the display scaling factor
            // and truncates. Example: offset (100, 50), factor 1.5 and stylus point (10.4, 20)
            // give (165, 105).
            return stroke.StylusPoints.Select(p => new SD.Point((int)((p.X + offset.X) * scalingFactor), (int)((p.Y + offset.Y) * scalingFactor))).ToList();
        }

        /// <summary>
        /// Lets the canvas take pen input.
        /// </summary>
        public void DrawLineStart(object s = null, System.Windows.Input.MouseButtonEventArgs e = null)
        {
            drawingCanvas.IsEnabled = true;
            drawingCanvas.IsHitTestVisible = true;
        }

        /// <summary>
        /// Ends a stroke that still holds the mouse.
        /// </summary>
        public void DrawLineStop(object s = null, System.Windows.Input.MouseButtonEventArgs e = null)
        {
            drawingCanvas.ReleaseMouseCapture();
        }

        public void Dispose()
        {
            drawingCanvas.ReleaseMouseCapture();
            drawingCanvas.IsEnabled = false;
        }
    }
}
