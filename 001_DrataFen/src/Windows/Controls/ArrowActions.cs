/*
 * Builds the arrow's tool bar in code. Each button raises an event or opens the colour popup, and
 * a colour click writes straight into the shared ArrowDrawingShape before raising updated.
 */
using DrataFen.Drawings;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SD = System.Drawing;

namespace DrataFen.Windows.Controls
{
    /// <summary>
    /// Tool bar of an arrow: delete it, pick its colour (lineColor popup), put a text box under it.
    /// </summary>
    public class ArrowActions : UserControl
    {
        /// <summary>
        /// Each event is raised with this control as sender and empty arguments; the owning
        /// ArrowShape subscribes to all three.
        /// </summary>
        public event EventHandler deleted;

        public event EventHandler updated;

        public event EventHandler addTextboxBelow;

        /// <summary>
        /// StaysOpen false makes the popup close by itself when the user clicks outside it.
        /// </summary>
        public readonly Popup lineColor = new Popup { StaysOpen = false };

        public ArrowActions(ArrowDrawingShape shape, bool toolBarHiddenManually)
        {
            var bar = new StackPanel { Orientation = Orientation.Horizontal };
            bar.Children.Add(ToolButton("X", (s, e) => deleted?.Invoke(this, EventArgs.Empty)));
            bar.Children.Add(ToolButton("\u25CF", (s, e) => lineColor.IsOpen = true));
            bar.Children.Add(ToolButton("T", (s, e) => addTextboxBelow?.Invoke(this, EventArgs.Empty)));

            var colors = new StackPanel { Orientation = Orientation.Horizontal, Background = Brushes.White };
            // One 20 × 20 button per colour, seven in all, each filled with the colour it applies.
            foreach (var color in new[] { Colors.Red, Colors.Orange, Colors.Yellow, Colors.LimeGreen, Colors.DodgerBlue, Colors.Black, Colors.White })
            {
                colors.Children.Add(new Button { Width = 20, Height = 20, Margin = new Thickness(2), Background = new SolidColorBrush(color) });
                ((Button)colors.Children[colors.Children.Count - 1]).Click += (s, e) =>
                {
                    // The shape paints with System.Drawing, so the WPF colour is rebuilt channel
                    // by channel, alpha included.
                    shape.BorderColor = SD.Color.FromArgb(color.A, color.R, color.G, color.B);
                    lineColor.IsOpen = false;
                    // Raised after the colour is set, so a listener that redraws already sees the
                    // new colour.
                    updated?.Invoke(this, EventArgs.Empty);
                };
            }

            lineColor.Child = colors;
            // The popup opens next to the bar as a whole, not next to the ● button.
            lineColor.PlacementTarget = bar;
            bar.Children.Add(lineColor);
            Content = bar;
            // Collapsed hides the bar and frees its space, but the control and its handlers stay
            // in place.
            Visibility = toolBarHiddenManually ? Visibility.Collapsed : Visibility.Visible;
        }

        private static Button ToolButton(string text, RoutedEventHandler click)
        {
            var button = new Button { Content = text, Padding = new Thickness(4, 0, 4, 0), Margin = new Thickness(1) };
            button.Click += click;
            return button;
        }
    }
}
