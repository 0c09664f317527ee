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
            InitializeComponent();
            // Built when shown, after HotkeyConfig.Start has registered the hotkeys, so each editor
            // shows whether its key was taken.
            Loaded += (s, e) => DataContext = new CaptureButtonsViewModel(HotkeyConfig.Hotkeys);
        }
    }
}
