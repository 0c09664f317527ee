/*
 * Runs the main page: its buttons start region, current-screen or full-screen recordings, sign in
 * and out of Teams, show the ZALSAVEX connection, save the folder and auto-run settings, and check
 * for and install updates. Every recording goes through OpenRecordWindow. It uses the shared
 * App.captureRecordOpen and App.ActiveRecordWindow to avoid opening a second record window. It
 * hides the main window while recording and, when the window closes, passes the window to
 * CaptureResults, TeamsShare or ZalsavexSender according to its State. The update path is split in
 * two: ShowUpdateAvailable stores the found version and enables the install button, and the
 * install button then downloads that stored version.
 */
using DrataFen.Capture;
using DrataFen.Config;
using DrataFen.Enums;
using DrataFen.Updater;
using DrataFen.ViewModels;
using DrataFen.Windows.Childwindows;
using DrataFen.Zalsavex.Classes;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DrataFen.Windows.Pages
{
    /// <summary>
    /// Interaction logic for MainPage.xaml: one control per job of the program.
    /// </summary>
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// The notification-area icons.
        /// </summary>
        public TrayIconHolder icon;

        /// <summary>
        /// View model behind the save-folder fields, seeded from the configured screenshot and
        /// recording paths; the save button asks it to store them.
        /// </summary>
        private readonly FilePathViewModel filePaths;
        /// <summary>
        /// Set only by ShowUpdateAvailable and read by the install button, so it stays null until
        /// an update has been found.
        /// </summary>
        private Version availableVersion;

        public MainPage()
        {
            InitializeComponent();
            icon = new TrayIconHolder();
            filePaths = new FilePathViewModel(AppConfig.localSavePath, AppConfig.localRecordingsSavePath);
            // Only the save-folder panel is bound to the paths view model.
            saveFolders.DataContext = filePaths;
            checkAutoRun.IsChecked = AppConfig.auto_run;
        }

        #region Recording
        public void RecordRegion()
        {
            OpenRecordWindow(() => new RegionRecordWindow(RegionRecordWindow.RecordingMode.Region));
        }

        public void RecordActiveScreen()
        {
            OpenRecordWindow(() => new RegionRecordWindow(RegionRecordWindow.RecordingMode.CurrentScreen));
        }

        public void RecordFullScreen()
        {
            OpenRecordWindow(() => new RegionRecordWindow(RegionRecordWindow.RecordingMode.Fullscreen));
        }

        /// <summary>
        /// Opens a record window unless one is open already; when it closes, its State says what
        /// to do with the recording.
        /// </summary>
        private void OpenRecordWindow(Func<RegionRecordWindow> createWindow)
        {
            // A request made while a record window is open only brings that window to the front,
            // so a second window is not opened.
            if (App.captureRecordOpen)
            {
                App.ActiveRecordWindow?.Activate();
                return;
            }
            App.captureRecordOpen = true;
            // Read before hiding, so that on close the main window is shown again only if it was
            // visible when the recording began.
            bool mainScreenWasVisible = App.MainScreen.IsVisible;
            App.MainScreen.Hide();

            RegionRecordWindow window = createWindow();
            App.ActiveRecordWindow = window;
            // Runs after the user is done with the window; State then names the chosen action, and
            // any state not listed in the switch just disposes the window.
            window.Closed += async (s, e) =>
            {
                if (mainScreenWasVisible)
                {
                    App.MainScreen.Show();
                }
                switch (window.State)
                {
                    case RegionRecordState.Save:
                    case RegionRecordState.SaveAs:
                    case RegionRecordState.Copied:
                    case RegionRecordState.Share:
                        await CaptureResults.Handle(window);
                        break;
                    case RegionRecordState.TeamsShare:
                        await TeamsShare.Handle(window);
                        break;
                    case RegionRecordState.CreateNewZalsavexMelding:
                    case RegionRecordState.AddToExistingZalsavexMelding:
                        await ZalsavexSender.Handle(window);
                        break;
                }
                // Disposed only after the awaited handler, because the handlers still read the
                // capture and choices from the window.
                window.Dispose();
            };
            window.Show();
            window.Activate();
        }

        private void btnRecordRegion_Click(object sender, RoutedEventArgs e)
        {
            RecordRegion();
        }

        private void btnRecordActiveScreen_Click(object sender, RoutedEventArgs e)
        {
            RecordActiveScreen();
        }

        private void btnRecordFullScreen_Click(object sender, RoutedEventArgs e)
        {
            RecordFullScreen();
        }
        #endregion

        #region Teams
        private async void btnTeamsSignIn_Click(object sender, RoutedEventArgs e)
        {
            await App.TeamsClientApplication.PromptForAuthentication();
            // Refreshes the Teams display whether or not the prompt succeeded.
            App.MainScreen.SetTeamsStatus();
        }

        private void btnTeamsSignOut_Click(object sender, RoutedEventArgs e)
        {
            App.TeamsClientApplication.SignOut();
            // SignOut clears Authenticated only after its awaits, so the status is set here.
            App.TeamsClientApplication.Authenticated = false;
            App.TeamsUser = null;
            App.MainScreen.SetTeamsStatus();
        }

        private void btnTeamsSettings_Click(object sender, RoutedEventArgs e)
        {
            App.MainScreen.ShowChildWindow(new TeamsIntegrationInitial());
        }
        #endregion

        #region Zalsavex
        /// <summary>
        /// Shows whether the Zalsavex web service is connected: the log-in fields or the user.
        /// </summary>
        public void SetZalsavexStatus()
        {
            // The record windows read the flag; they drop App.HttpHelper when the connection is lost.
            App.ConnectedToZalsavex = App.HttpHelper != null;
            zalsavexLogin.ShowState();
        }

        private void btnZalsavexExplanation_Click(object sender, RoutedEventArgs e)
        {
            App.MainScreen.ShowChildWindow(new ZalsavexExplanation());
        }
        #endregion

        #region Settings
        private void btnSaveFolders_Click(object sender, RoutedEventArgs e)
        {
            filePaths.TrySavePaths();
        }

        private void checkAutoRun_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so null counts as off.
            AppConfig.auto_run = checkAutoRun.IsChecked == true;
        }
        #endregion

        #region Updates
        /// <summary>
        /// Offers the given newer version for installation and tells the user from the tray.
        /// </summary>
        public void ShowUpdateAvailable(Version version)
        {
            availableVersion = version;
            updateStatus.Text = $"Version {version} is available.";
            btnInstallUpdate.IsEnabled = true;
            icon.ShowBalloon("Update available", $"Version {version} is available. Open the program to install it.");
        }

        private async void btnCheckForUpdate_Click(object sender, RoutedEventArgs e)
        {
            btnCheckForUpdate.IsEnabled = false;
            // The check runs on a worker thread so the page stays responsive, and the button stays
            // disabled meanwhile so that checks do not overlap.
            var (state, version) = await Task.Run(() => PackageUpdater.CheckForUpdate());
            btnCheckForUpdate.IsEnabled = true;
            switch (state)
            {
                case UpdateState.UpdateAvailable:
                    ShowUpdateAvailable(version);
                    break;
                case UpdateState.NoUpdateAvailable:
                    updateStatus.Text = "You have the latest version.";
                    break;
                // Every other state is reported as a failed check.
                default:
                    updateStatus.Text = "Could not check for updates. Check your internet connection.";
                    break;
            }
        }

        private async void btnInstallUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The download reports into the dialog; when it is done the installer starts and this
            // program ends.
            var controller = await App.MainScreen.ShowProgressAsync("Updating", $"Downloading version {availableVersion}...");
            PackageUpdater.ApplyUpdate(availableVersion, controller);
        }
        #endregion
    }
}
