using DrataFen.Hotkey;
using DrataFen.Warnings;
using DrataFen.Windows.Pages.SubPage;
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace DrataFen.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml. Hosts the main page; closing it hides it to the tray
    /// unless shouldClose is set.
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Held for the life of the program so that a second start finds it taken.
        /// </summary>
        public Mutex mutex;
        public bool shouldClose = false;

        /// <summary>
        /// False when another instance already held the mutex.
        /// </summary>
        public bool IsFirstInstance { get; }

        public MainWindow()
        {
            mutex = new Mutex(true, @"Local\DrataFen.MainScreen", out bool createdNew);
            IsFirstInstance = createdNew;
            InitializeComponent();
            App.MainPage = mainPage;
        }

        /// <summary>
        /// Shows the Teams sign-in state on the page and offers sign in or sign out to match.
        /// </summary>
        public void SetTeamsStatus()
        {
            bool signedIn = App.TeamsClientApplication != null && App.TeamsClientApplication.Authenticated;
            mainPage.teamsStatus.Text = signedIn ? "Signed in to Teams" : "Not signed in to Teams";
            mainPage.btnTeamsSignIn.Visibility = signedIn ? Visibility.Collapsed : Visibility.Visible;
            mainPage.btnTeamsSignOut.Visibility = signedIn ? Visibility.Visible : Visibility.Collapsed;
            mainPage.btnTeamsSettings.IsEnabled = signedIn;
        }

        public void ResetNotifications()
        {
            notifications.Children.Clear();
        }

        /// <summary>
        /// Shows a warning above the page, once per message, with a button for its action.
        /// </summary>
        public void UpdateNotifications(WarningModel warning)
        {
            if (notifications.Children.OfType<DockPanel>().Any(x => (string)x.Tag == warning.Message))
            {
                return;
            }
            var action = new Button { Content = warning.ActionText, Margin = new Thickness(5, 0, 0, 0) };
            action.Click += (s, e) => NotificationAction_Click(warning);
            DockPanel.SetDock(action, Dock.Right);
            notifications.Children.Add(new DockPanel
            {
                Tag = warning.Message,
                Margin = new Thickness(10, 5, 10, 5),
                Children = { action, new TextBlock { Text = warning.Message, TextWrapping = TextWrapping.Wrap } }
            });
        }

        /// <summary>
        /// NoHotKeysConfigured: every hotkey goes back to its default and the hotkey settings show it.
        /// </summary>
        private void NotificationAction_Click(WarningModel warning)
        {
            if (warning.Type == WarningType.NoHotKeysConfigured)
            {
                HotkeyConfig.RestoreDefaults(HotkeyType.Show, true);
                HotkeyConfig.UpdateHotkeys();
                HotkeyConfig.Save();
                mainPage.hotkeySettings.DataContext = new CaptureButtonsViewModel(HotkeyConfig.Hotkeys);
                ResetNotifications();
            }
        }

        /// <summary>
        /// Shows a child window over the page; child windows closed since (by Close() or by IsOpen)
        /// are taken out first.
        /// </summary>
        public void ShowChildWindow(ChildWindow childWindow)
        {
            foreach (var closed in childWindowHost.Children.OfType<ChildWindow>().Where(x => !x.IsOpen).ToList())
            {
                childWindowHost.Children.Remove(closed);
            }
            childWindowHost.Children.Add(childWindow);
            childWindow.IsOpen = true;
        }

        public void ShowFromTray()
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        private void MainWindow_Activated(object sender, System.EventArgs e)
        {
            // The silent sign-in at start-up finishes in the background, so the state is read again
            // whenever the window comes up.
            SetTeamsStatus();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!shouldClose)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
