// Stand-in for Telerik's RadCallout (Telerik UI for WPF is not served here): a bordered content box with an
// optional triangle arrow on top pointing at what it is shown for.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Telerik.Windows.Controls
{
    public enum CalloutArrowType
    {
        None,
        Triangle
    }

    public class RadCallout : ContentControl
    {
        public static readonly DependencyProperty ArrowTypeProperty =
            DependencyProperty.Register(nameof(ArrowType), typeof(CalloutArrowType), typeof(RadCallout), new PropertyMetadata(CalloutArrowType.Triangle));

        static RadCallout()
        {
            var root = new FrameworkElementFactory(typeof(DockPanel));

            // The arrow is a fixed 20 by 10 triangle, docked above the content and centred, and
            // this stub has no setting to move it, unlike Telerik's RadCallout, which places its
            // arrow from the ArrowAnchorPoint, ArrowBasePoint1 and ArrowBasePoint2 properties.
            var arrow = new FrameworkElementFactory(typeof(Path), "PART_Arrow");
            arrow.SetValue(DockPanel.DockProperty, Dock.Top);
            arrow.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            arrow.SetValue(Path.DataProperty, Geometry.Parse("M0,10 L10,0 L20,10 Z"));
            arrow.SetBinding(Shape.FillProperty, new Binding(nameof(Background)) { RelativeSource = RelativeSource.TemplatedParent });
            arrow.SetBinding(Shape.StrokeProperty, new Binding(nameof(BorderBrush)) { RelativeSource = RelativeSource.TemplatedParent });
            root.AppendChild(arrow);

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetBinding(Border.BackgroundProperty, new Binding(nameof(Background)) { RelativeSource = RelativeSource.TemplatedParent });
            border.SetBinding(Border.BorderBrushProperty, new Binding(nameof(BorderBrush)) { RelativeSource = RelativeSource.TemplatedParent });
            border.SetBinding(Border.BorderThicknessProperty, new Binding(nameof(BorderThickness)) { RelativeSource = RelativeSource.TemplatedParent });
            border.SetBinding(Border.PaddingProperty, new Binding(nameof(Padding)) { RelativeSource = RelativeSource.TemplatedParent });
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            root.AppendChild(border);

            var template = new ControlTemplate(typeof(RadCallout)) { VisualTree = root };
            var noArrow = new Trigger { Property = ArrowTypeProperty, Value = CalloutArrowType.None };
            noArrow.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed, "PART_Arrow"));
            template.Triggers.Add(noArrow);
            TemplateProperty.OverrideMetadata(typeof(RadCallout), new FrameworkPropertyMetadata(template));
            BackgroundProperty.OverrideMetadata(typeof(RadCallout), new FrameworkPropertyMetadata(SystemColors.WindowBrush));
            BorderBrushProperty.OverrideMetadata(typeof(RadCallout), new FrameworkPropertyMetadata(SystemColors.ActiveBorderBrush));
        }

        public CalloutArrowType ArrowType
        {
            get => (CalloutArrowType)GetValue(ArrowTypeProperty);
            set => SetValue(ArrowTypeProperty, value);
        }
    }
}
