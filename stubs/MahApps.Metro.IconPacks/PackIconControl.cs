// Stand-in for MahApps.Metro.IconPacks (not served here): an icon control drawing the geometry of its Kind in its
// Foreground, scaled to its size. The shapes are simple own drawings of what each Kind names.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    public abstract class PackIconControl : Control
    {
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(nameof(Data), typeof(Geometry), typeof(PackIconControl), new PropertyMetadata(null));

        static PackIconControl()
        {
            var path = new FrameworkElementFactory(typeof(Path));
            path.SetValue(Path.StretchProperty, Stretch.Uniform);
            path.SetBinding(Path.DataProperty, new Binding(nameof(Data)) { RelativeSource = RelativeSource.TemplatedParent });
            path.SetBinding(Shape.FillProperty, new Binding(nameof(Foreground)) { RelativeSource = RelativeSource.TemplatedParent });
            TemplateProperty.OverrideMetadata(typeof(PackIconControl),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(PackIconControl)) { VisualTree = path }));
            WidthProperty.OverrideMetadata(typeof(PackIconControl), new FrameworkPropertyMetadata(16.0));
            HeightProperty.OverrideMetadata(typeof(PackIconControl), new FrameworkPropertyMetadata(16.0));
        }

        /// <summary>The drawn shape (24x24 units, even-odd filled).</summary>
        public Geometry Data
        {
            get => (Geometry)GetValue(DataProperty);
            protected set => SetValue(DataProperty, value);
        }

        protected static readonly string Speaker = "M3,9 H7 L12,4 V20 L7,15 H3 Z ";
        protected static readonly string Microphone = "M9,4 A3,3 0 0 1 15,4 V11 A3,3 0 0 1 9,11 Z "
            + "M6,10 H7.5 A4.5,4.5 0 0 0 16.5,10 H18 A6,6 0 0 1 12.75,15.95 V19 H15 V20.5 H9 V19 H11.25 V15.95 A6,6 0 0 1 6,10 Z ";
        protected static readonly string Bubble = "M3,3 H21 V17 H14 L12,20 L10,17 H3 Z ";
    }
}
