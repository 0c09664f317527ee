// Stand-in for Telerik's RadListBox (Telerik UI for WPF is not served here): a WPF ListBox that can keep
// the selected item scrolled into view.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadListBox : ListBox
    {
        public static readonly DependencyProperty IsScrollIntoViewEnabledProperty =
            DependencyProperty.Register(nameof(IsScrollIntoViewEnabled), typeof(bool), typeof(RadListBox), new PropertyMetadata(false));

        static RadListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadListBox), new FrameworkPropertyMetadata(typeof(ListBox)));
        }

        /// <summary>Scrolls a newly selected item into view when true.</summary>
        public bool IsScrollIntoViewEnabled
        {
            get => (bool)GetValue(IsScrollIntoViewEnabledProperty);
            set => SetValue(IsScrollIntoViewEnabledProperty, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (IsScrollIntoViewEnabled && SelectedItem != null)
            {
                ScrollIntoView(SelectedItem);
            }
        }
    }
}
