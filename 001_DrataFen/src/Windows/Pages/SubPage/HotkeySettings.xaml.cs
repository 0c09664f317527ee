using DrataFen.Hotkey;
using System.Windows.Controls;

namespace DrataFen.Windows.Pages.SubPage
{
    /// <summary>
    /// Settings view with an editor for every global hotkey.
    /// </summary>
    public partial class HotkeySettings : UserControl
    {
        public HotkeySettings()
        {
            DataContext = new CaptureButtonsViewModel(HotkeyConfig.Hotkeys);
            InitializeComponent();
        }
    }
}
