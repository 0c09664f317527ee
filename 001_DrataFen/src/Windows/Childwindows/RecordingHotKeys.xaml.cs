/*
 * A user control for editing hotkeys, bound to a CaptureButtonsViewModel built over the shared
 * HotkeyConfig.Hotkeys collection. The type-specific constructor collapses every label and hotkey
 * field except the one for the requested hotkey, and stretches that field across two grid columns.
 * The other constructor keeps the layout from the XAML and sets a general title. On close, the
 * owning RegionRecordWindow gets a fresh view model over the same collection and is rebound to it.
 * Then every callout popup is closed and memory use is trimmed.
 */
using DrataFen.Config;
using DrataFen.Hotkey;
using DrataFen.Native;
using DrataFen.Windows.Controls;
using DrataFen.Windows.Pages.SubPage;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DrataFen.Windows.Childwindows
{
    /// <summary>
    /// Interaction logic for RecordingHotKeys.xaml
    /// </summary>
    public partial class RecordingHotKeys : UserControl
    {
        // Private properties/fields
        private ObservableCollection<HotkeyConf> Confs { get; } = HotkeyConfig.Hotkeys;
        /// <summary>
        /// Serves as this control's DataContext and is built over Confs, the same collection that
        /// btnClose_Click later hands to the window's new view model.
        /// </summary>
        private CaptureButtonsViewModel viewModel = null;

        /// <summary>
        /// Must be non-null, because btnClose_Click dereferences it without a check.
        /// </summary>
        private RegionRecordWindow regionRecordWindow = null;

        public RecordingHotKeys(HotkeyType hotKeyType, RegionRecordWindow regionRecordWindow)
        {
            viewModel = new CaptureButtonsViewModel(Confs);
            // Assigned before InitializeComponent, so XAML elements inherit the view model as soon
            // as they are created.
            DataContext = viewModel;
            this.regionRecordWindow = regionRecordWindow;
            InitializeComponent();
            // Each case hides all four labels and all hotkey fields except one. For example,
            // PauseRecordingHotKeyType leaves only pauseRecordingHotKey visible, spanning two grid
            // columns, and titles it "Pause recording".
            switch (hotKeyType)
            {
                case HotkeyType.RecordingHotKeyType:
                    startRecordingLabel.Visibility = Visibility.Collapsed;
                    stopRecordingLabel.Visibility = Visibility.Collapsed;
                    showHideToolBarLabel.Visibility = Visibility.Collapsed;
                    recordingHotKey.Visibility = Visibility.Visible;
                    stopRecordingHotKey.Visibility = Visibility.Collapsed;
                    showHideToolsHotKey.Visibility = Visibility.Collapsed;
                    pauseRecordingHotKey.Visibility = Visibility.Collapsed;
                    pauseRecordinglabel.Visibility = Visibility.Collapsed;
                    Grid.SetColumnSpan(recordingHotKey, 2);
                    titleText.Text = "Start recording";
                    break;

                case HotkeyType.PauseRecordingHotKeyType:
                    pauseRecordinglabel.Visibility = Visibility.Collapsed;
                    startRecordingLabel.Visibility = Visibility.Collapsed;
                    stopRecordingLabel.Visibility = Visibility.Collapsed;
                    showHideToolBarLabel.Visibility = Visibility.Collapsed;
                    recordingHotKey.Visibility = Visibility.Collapsed;
                    stopRecordingHotKey.Visibility = Visibility.Collapsed;
                    showHideToolsHotKey.Visibility = Visibility.Collapsed;
                    pauseRecordingHotKey.Visibility = Visibility.Visible;
                    Grid.SetColumnSpan(pauseRecordingHotKey, 2);
                    titleText.Text = "Pause recording";
                    break;

                case HotkeyType.StopRecordingHotKeyType:
                    startRecordingLabel.Visibility = Visibility.Collapsed;
                    stopRecordingLabel.Visibility = Visibility.Collapsed;
                    showHideToolBarLabel.Visibility = Visibility.Collapsed;
                    stopRecordingHotKey.Visibility = Visibility.Visible;
                    recordingHotKey.Visibility = Visibility.Collapsed;
                    showHideToolsHotKey.Visibility = Visibility.Collapsed;
                    pauseRecordingHotKey.Visibility = Visibility.Collapsed;
                    pauseRecordinglabel.Visibility = Visibility.Collapsed;
                    titleText.Text = "Stop recording";
                    Grid.SetColumnSpan(stopRecordingHotKey, 2);
                    break;

                case HotkeyType.ShowHideHotKeyType:
                    startRecordingLabel.Visibility = Visibility.Collapsed;
                    stopRecordingLabel.Visibility = Visibility.Collapsed;
                    showHideToolBarLabel.Visibility = Visibility.Collapsed;
                    showHideToolsHotKey.Visibility = Visibility.Visible;
                    stopRecordingHotKey.Visibility = Visibility.Collapsed;
                    recordingHotKey.Visibility = Visibility.Collapsed;
                    pauseRecordingHotKey.Visibility = Visibility.Collapsed;
                    pauseRecordinglabel.Visibility = Visibility.Collapsed;
                    titleText.Text = "Toggle toolbar";
                    Grid.SetColumnSpan(showHideToolsHotKey, 2);
                    break;

                // Any other hotkey type leaves the XAML's default visibility and title untouched.
                default:
                    break;
            }
        }

        /// <summary>
        /// Leaves all visibility as declared in the XAML and only replaces the title with a general
        /// one.
        /// </summary>
        public RecordingHotKeys(RegionRecordWindow regionRecordWindow)
        {
            viewModel = new CaptureButtonsViewModel(Confs);
            DataContext = viewModel;
            this.regionRecordWindow = regionRecordWindow;
            InitializeComponent();
            titleText.Text = "Configure recording hotkeys";
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Clearing DataContext first and then setting it back to the window makes WPF
            // re-evaluate every binding against the new CaptureButtons instance. Re-assigning the
            // same object would not trigger that refresh.
            regionRecordWindow.DataContext = null;
            // The fresh view model reads HotkeyConfig.Hotkeys again, so the window picks up the
            // hotkeys as just edited here.
            regionRecordWindow.CaptureButtons = new CaptureButtonsViewModel(HotkeyConfig.Hotkeys);
            regionRecordWindow.DataContext = regionRecordWindow;
            // Closes every open Telerik callout popup, not only one that holds this control.
            Telerik.Windows.Controls.CalloutPopupService.CloseAll();
            NativeMethods.TrimMemoryUse();
        }
    }
}
