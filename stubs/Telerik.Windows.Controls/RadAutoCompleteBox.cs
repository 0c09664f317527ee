// Stand-in for Telerik's RadAutoCompleteBox (Telerik UI for WPF is not served here): an editable WPF ComboBox
// whose typed text completes to a matching item; SelectedItem/SelectedItemProperty are the Selector ones.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadAutoCompleteBox : ComboBox
    {
        static RadAutoCompleteBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadAutoCompleteBox), new FrameworkPropertyMetadata(typeof(ComboBox)));
            IsEditableProperty.OverrideMetadata(typeof(RadAutoCompleteBox), new FrameworkPropertyMetadata(true));
        }
    }
}
