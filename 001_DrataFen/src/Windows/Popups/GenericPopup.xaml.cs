using System.Windows;

namespace DrataFen.Windows.Popups
{
    /// <summary>
    /// Interaction logic for GenericPopup.xaml: a small notice with an OK button. The caller sets
    /// tbNotice.Content and shows it.
    /// </summary>
    public partial class GenericPopup : Window
    {
        public GenericPopup()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
