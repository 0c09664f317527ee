// Stand-in for Telerik's RadNumericUpDown (Telerik UI for WPF is not served here): a RangeBase shown as a text
// box with up/down buttons that step Value by SmallChange within Minimum..Maximum.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A RangeBase with a template built in code: a text box two-way bound to Value beside up and
    /// down repeat buttons, whose clicks are wired in OnApplyTemplate to step Value by SmallChange,
    /// while RangeBase coerces Value into Minimum..Maximum.
    /// </summary>
    public class RadNumericUpDown : RangeBase
    {
        static RadNumericUpDown()
        {
            MaximumProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(double.MaxValue));
            SmallChangeProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(1.0));

            var root = new FrameworkElementFactory(typeof(DockPanel));
            var buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(Step("PART_Up", "\u25B2"));
            buttons.AppendChild(Step("PART_Down", "\u25BC"));
            root.AppendChild(buttons);

            var text = new FrameworkElementFactory(typeof(TextBox));
            text.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            text.SetBinding(TextBox.TextProperty, new Binding(nameof(Value))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay
            });
            root.AppendChild(text);

            TemplateProperty.OverrideMetadata(typeof(RadNumericUpDown),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(RadNumericUpDown)) { VisualTree = root }));
        }

        private static FrameworkElementFactory Step(string name, string glyph)
        {
            var button = new FrameworkElementFactory(typeof(RepeatButton), name);
            button.SetValue(ContentControl.ContentProperty, glyph);
            button.SetValue(Control.FontSizeProperty, 7.0);
            button.SetValue(Control.PaddingProperty, new Thickness(3, 0, 3, 0));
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
