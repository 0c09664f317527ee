// Stand-in for Telerik's RadWatermarkTextBox (Telerik UI for WPF is not served here):
// a TextBox that shows WatermarkContent in grey while it is empty; CurrentText is the text as typed.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Once loaded, the box adds one adorner to its adorner layer; the adorner draws the ToString
    /// text of WatermarkContent in grey italics, vertically centred, only while Text is empty, and
    /// each text change redraws it.
    /// </summary>
    public class RadWatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register(nameof(WatermarkContent), typeof(object), typeof(RadWatermarkTextBox), new PropertyMetadata(null));

        static RadWatermarkTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadWatermarkTextBox), new FrameworkPropertyMetadata(typeof(TextBox)));
        }

        private WatermarkAdorner watermark;

        public RadWatermarkTextBox()
        {
            Loaded += (s, e) =>
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (watermark == null && layer != null)
                {
                    watermark = new WatermarkAdorner(this);
                    layer.Add(watermark);
                }
            };
            TextChanged += (s, e) => watermark?.InvalidateVisual();
        }

        /// <summary>Shown while the box is empty.</summary>
        public object WatermarkContent
        {
            get => GetValue(WatermarkContentProperty);
            set => SetValue(WatermarkContentProperty, value);
        }

        /// <summary>The text as currently typed.</summary>
        public string CurrentText
        {
            get => Text;
            set => Text = value;
        }

        private sealed class WatermarkAdorner : Adorner
        {
            private readonly RadWatermarkTextBox box;

            public WatermarkAdorner(RadWatermarkTextBox box) : base(box)
            {
                this.box = box;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                if (!string.IsNullOrEmpty(box.Text) || box.WatermarkContent == null)
                {
                    return;
                }
                var text = new FormattedText(box.WatermarkContent.ToString(), CultureInfo.CurrentUICulture, box.FlowDirection,
                    new Typeface(box.FontFamily, FontStyles.Italic, box.FontWeight, box.FontStretch), box.FontSize, Brushes.Gray,
                    VisualTreeHelper.GetDpi(box).PixelsPerDip);
                drawingContext.DrawText(text, new Point(box.Padding.Left + box.BorderThickness.Left + 3,
                    (box.ActualHeight - text.Height) / 2));
            }
        }
    }
}
