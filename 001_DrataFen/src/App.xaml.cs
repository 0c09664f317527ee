using DrataFen.Config;
using DrataFen.Enums;
using DrataFen.Helpers;
using DrataFen.Hotkey;
using DrataFen.Native;
using DrataFen.Updater;
using DrataFen.Windows;
using DrataFen.Windows.Pages;
using Microsoft.Win32;
using Solvivia.SiliconCore.TeamsIntegration.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using ZALSAVEX.CallApplication.OutlookAddin.Models;

namespace DrataFen
{
    /// <summary>
    /// Interaction logic for App.xaml. Holds the state the windows share and starts the program:
    /// settings, Teams sign-in, audio devices, the main window, global hotkeys and the update check.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Registry key and value name under which the Teams token cache is kept (DPAPI protected).
        /// </summary>
        private const string TeamsRegistryKey = @"HKEY_CURRENT_USER\Software\DrataFen\Teams";
        private const string TeamsTokenName = "TeamsTokenCache";

        public static MainWindow MainScreen { get; set; }
        public static MainPage MainPage { get; set; }

        public static ClientApplication TeamsClientApplication { get; set; }
        /// <summary>
        /// Created by the Teams windows on first use, once signed in.
        /// </summary>
        public static TeamsClient TeamsClient { get; set; }
        public static TeamsUser TeamsUser { get; set; }

        /// <summary>
        /// Zalsavex web service client; set by the Zalsavex login, null when not connected.
        /// </summary>
        public static HttpHelper HttpHelper { get; set; }
        public static bool ConnectedToZalsavex { get; set; }
        public static CallAddViewModel CallAddViewModel { get; set; }

        /// <summary>
        /// DirectShow audio inputs, without the loopback capturer. NativeAudio refreshes the list
        /// when a device is added, removed or changes state.
        /// </summary>
        public static List<string> AudioDevices { get; set; } = new List<string>();
        public static event EventHandler AudioDevicesUpdated;
        public static bool CanRecordAudio { get; set; }

        public static int FreehandZIndex { get; set; }
        public static string TempMsiPath { get; set; }
        public static string VersionString => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// The open record window; only one is open at a time.
        /// </summary>
        public static RegionRecordWindow ActiveRecordWindow { get; set; }
        public static bool captureRecordOpen { get; set; }

        /// <summary>
        /// Kept alive so its device notifications keep reaching AudioDevices; it also names the
        /// microphone to use when none is chosen.
        /// </summary>
        internal static NativeAudio nativeAudio;

        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            AppConfig.CheckIfValidConfig();
            // The update check compares the server's version with this one.
            AppConfig.last_version = Version.Parse(VersionString);

            MainScreen = new MainWindow();
            if (!MainScreen.IsFirstInstance)
            {
                // Another instance holds the mutex: leave it running and quit this one.
                MainScreen.shouldClose = true;
                MainScreen.Close();
                Shutdown();
                return;
            }

            TeamsClientApplication = new ClientApplication(ConfigurationManager.AppSettings["teams_client_id"], TeamsRegistryKey, TeamsTokenName);
            TeamsClientApplication.TryGetSilentToken();

            AudioDevices = DirectShowHelper.GetAudioDevices().Where(x => !x.Contains("virtual-audio-capturer")).ToList();
            CanRecordAudio = DirectShowHelper.CheckIfCanRecordAudio();
            nativeAudio = new NativeAudio();

            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            if (!AppConfig.open_minimized)
            {
                MainScreen.Show();
            }
            HotkeyConfig.HotkeyPressed += HotkeyConfig_HotkeyPressed;
            HotkeyConfig.Start(MainScreen);

            if (AppConfig.background_updating)
            {
                // The check reads the version file synchronously, so it runs off the UI thread.
                var (state, version) = await Task.Run(() => PackageUpdater.CheckForUpdate());
                if (state == UpdateState.UpdateAvailable)
                {
                    MainPage.ShowUpdateAvailable(version);
                }
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
            MainPage?.icon?.Dispose();
        }

        /// <summary>
        /// Global hotkeys: the recording starts open a record window (the plain Recording key a
        /// region one), the recording keys act on the open one as its buttons do, Show brings up
        /// the main window. Screenshot keys have no job in this program.
        /// </summary>
        private void HotkeyConfig_HotkeyPressed(HotkeyType type)
        {
            switch (type)
            {
                case HotkeyType.RegionRecording:
                case HotkeyType.Recording:
                    MainPage.RecordRegion();
                    break;
                case HotkeyType.ActiveScreenRecording:
                    MainPage.RecordActiveScreen();
                    break;
                case HotkeyType.FullscreenRecording:
                    MainPage.RecordFullScreen();
                    break;
                case HotkeyType.RecordingHotKeyType:
                    // Like the record button: start from a selected area, or resume a pause.
                    if (ActiveRecordWindow?.State == RegionRecordState.Selected || ActiveRecordWindow?.State == RegionRecordState.Paused)
                    {
                        ActiveRecordWindow.StartRecording();
                    }
                    break;
                case HotkeyType.StopRecordingHotKeyType:
                    // Like the stop button, which cannot be clicked during the start countdown
                    // (the recorder does not exist yet).
                    if ((ActiveRecordWindow?.State == RegionRecordState.Recording || ActiveRecordWindow?.State == RegionRecordState.Paused)
                        && ActiveRecordWindow.btnStop.IsHitTestVisible)
                    {
                        ActiveRecordWindow.StopRecording();
                    }
                    break;
                case HotkeyType.PauseRecordingHotKeyType:
                    // Like the pause button, only while recording (not during the start countdown)
                    // and when pausing is allowed.
                    if (ActiveRecordWindow?.State == RegionRecordState.Recording && AppConfig.allow_stop_start_recording
                        && ActiveRecordWindow.btnPause.IsHitTestVisible)
                    {
                        ActiveRecordWindow.PauseRecording();
                    }
                    break;
                case HotkeyType.ShowHideHotKeyType:
                    ActiveRecordWindow?.ToggleTools();
                    break;
                case HotkeyType.Show:
                    MainScreen.ShowFromTray();
                    break;
            }
        }

        public static void CallAudioDevicesUpdatedEventHandler()
        {
            AudioDevicesUpdated?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// A record window covers the screens as they were when it opened; after a display change
        /// one that is not recording yet is closed, so the next one opens on the new layout.
        /// </summary>
        public static void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Current.Dispatcher.Invoke(() =>
            {
                // The states before Recording are the ones of selecting the area.
                if (ActiveRecordWindow != null && ActiveRecordWindow.State < RegionRecordState.Recording)
                {
                    ActiveRecordWindow.Close();
                }
            });
        }
    }
}
