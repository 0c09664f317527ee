// Stand-in for Telerik's RadComboBox (Telerik UI for WPF is not served here): a WPF ComboBox.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadComboBox : ComboBox
    {
        static RadComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadComboBox), new FrameworkPropertyMetadata(typeof(ComboBox)));
        }
    }
}
