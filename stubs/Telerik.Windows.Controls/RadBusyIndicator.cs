// Stand-in for Telerik's RadBusyIndicator (Telerik UI for WPF is not served here):
// a ContentControl that lays a busy overlay (BusyContent and a running progress bar) over its content while IsBusy is true.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(RadBusyIndicator), new PropertyMetadata(false));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register(nameof(BusyContent), typeof(object), typeof(RadBusyIndicator), new PropertyMetadata("Loading..."));

        static RadBusyIndicator()
        {
            var root = new FrameworkElementFactory(typeof(Grid));

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            root.AppendChild(content);

            var overlay = new FrameworkElementFactory(typeof(Grid));
            overlay.SetValue(Panel.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF)));
            // The overlay follows IsBusy at once, so this stub shows it with no delay, unlike
            // Telerik's RadBusyIndicator, whose DisplayAfter waits a short time by default before
            // showing the overlay.
            overlay.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(IsBusy))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });

            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            panel.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            var busyContent = new FrameworkElementFactory(typeof(ContentPresenter));
            busyContent.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(BusyContent)) { RelativeSource = RelativeSource.TemplatedParent });
            busyContent.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            panel.AppendChild(busyContent);

            var bar = new FrameworkElementFactory(typeof(ProgressBar));
            bar.SetValue(ProgressBar.IsIndeterminateProperty, true);
            bar.SetValue(FrameworkElement.WidthProperty, 120.0);
            bar.SetValue(FrameworkElement.HeightProperty, 8.0);
            bar.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 4, 0, 0));
            panel.AppendChild(bar);

            overlay.AppendChild(panel);
            root.AppendChild(overlay);

            TemplateProperty.OverrideMetadata(typeof(RadBusyIndicator),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(RadBusyIndicator)) { VisualTree = root }));
        }

        /// <summary>Shows the busy overlay over the content while true.</summary>
        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        /// <summary>What the overlay shows above its progress bar.</summary>
        public object BusyContent
        {
            get => GetValue(BusyContentProperty);
            set => SetValue(BusyContentProperty, value);
        }
    }
}
