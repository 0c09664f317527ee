// Stand-in for MahApps.Metro's NumericUpDown (MahApps.Metro is not served here): a RangeBase shown as a text box
// with up/down buttons that step Value by SmallChange within Minimum..Maximum.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace MahApps.Metro.Controls
{
    public class NumericUpDown : RangeBase
    {
        static NumericUpDown()
        {
            // Only Maximum is overridden, so Minimum keeps RangeBase's default of 0 and Value is
            // coerced up to 0. MahApps instead defaults Minimum to double.MinValue and steps by
            // its Interval property rather than SmallChange.
            MaximumProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(double.MaxValue));
            SmallChangeProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(1.0));

            var root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(Step("PART_Up", "+"));
            root.AppendChild(Step("PART_Down", "\u2212"));
            var text = new FrameworkElementFactory(typeof(TextBox));
            text.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            text.SetBinding(TextBox.TextProperty, new Binding(nameof(Value))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay
            });
            root.AppendChild(text);

            TemplateProperty.OverrideMetadata(typeof(NumericUpDown),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(NumericUpDown)) { VisualTree = root }));
        }

        private static FrameworkElementFactory Step(string name, string glyph)
        {
            var button = new FrameworkElementFactory(typeof(RepeatButton), name);
            button.SetValue(DockPanel.DockProperty, Dock.Right);
            button.SetValue(ContentControl.ContentProperty, glyph);
            button.SetValue(FrameworkElement.MinWidthProperty, 20.0);
            return button;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Up") is RepeatButton up)
            {
                up.Click += (s, e) => Value += SmallChange;
            }
            if (GetTemplateChild("PART_Down") is RepeatButton down)
            {
                down.Click += (s, e) => Value -= SmallChange;
            }
        }
    }
}
