/*
 * A MahApps child window whose only code loads its XAML-defined content; it adds no behaviour of
 * its own.
 */
using MahApps.Metro.SimpleChildWindow;

namespace DrataFen.Windows.Childwindows
{
    /// <summary>
    /// Interaction logic for ZalsavexExplanation.xaml
    /// </summary>
    public partial class ZalsavexExplanation : ChildWindow
    {
        public ZalsavexExplanation()
        {
            InitializeComponent();
        }
    }
}
