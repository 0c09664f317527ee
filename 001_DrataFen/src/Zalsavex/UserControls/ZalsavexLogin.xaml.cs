using DrataFen.Capture;
using DrataFen.Helpers;
using DrataFen.Zalsavex.Classes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrataFen.Zalsavex.UserControls
{
    /// <summary>
    /// Log-in to the ZALSAVEX meldingen web service. The credentials are kept in the Windows
    /// Credential Manager, so the next start logs in by itself.
    /// </summary>
    public partial class ZalsavexLogin : UserControl
    {
        /// <summary>
        /// Credential Manager target of the stored log-in; RegionRecordWindow removes it when the
        /// connection is lost.
        /// </summary>
        public const string CredentialTarget = "DrataFentureToolZalsavexMeldingenSysteem";

        public ZalsavexLogin()
        {
            InitializeComponent();
            LogInWithStoredCredentials();
        }

        /// <summary>
        /// Runs at start-up, also when the program starts minimized and the page is not shown.
        /// </summary>
        private async void LogInWithStoredCredentials()
        {
            var stored = CredentialUtil.ReadCredentials(CredentialTarget);
            if (stored != null)
            {
                await Connect(stored.UserName, stored.Password);
            }
            ShowState();
        }

        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            await LogIn();
        }

        private async void passwordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                await LogIn();
            }
        }

        private async Task LogIn()
        {
            if (await Connect(userNameBox.Text, passwordBox.Password))
            {
                passwordBox.Clear();
                errorText.Visibility = Visibility.Collapsed;
            }
            else
            {
                errorText.Text = "Log in failed. Please check your user name, password and connection.";
                errorText.Visibility = Visibility.Visible;
            }
            ShowState();
        }

        /// <summary>
        /// Checks the user with the web service; on success stores the credentials and makes the
        /// client the program's connection.
        /// </summary>
        private async Task<bool> Connect(string userName, string password)
        {
            busyIndicator.IsBusy = true;
            var httpHelper = new HttpHelper(userName, password);
            var canConnect = await Task.Run(() => httpHelper.SetCanConnect());
            busyIndicator.IsBusy = false;
            if (!canConnect)
            {
                return false;
            }
            CredentialUtil.StoreCredentials(CredentialTarget, userName, password);
            App.HttpHelper = httpHelper;
            App.MainPage.SetZalsavexStatus();
            return true;
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            App.HttpHelper = null;
            CredentialUtil.RemoveCredentials(CredentialTarget);
            ZalsavexGlobals.CurrentUser = null;
            ZalsavexGlobals.CurrentUserId = null;
            App.MainPage.SetZalsavexStatus();
            ShowState();
        }

        /// <summary>
        /// Shows the log-in fields, or the logged-in user, after App.HttpHelper.
        /// </summary>
        public void ShowState()
        {
            var connected = App.HttpHelper != null;
            loginPanel.Visibility = connected ? Visibility.Collapsed : Visibility.Visible;
            loggedInPanel.Visibility = connected ? Visibility.Visible : Visibility.Collapsed;
            loggedInText.Text = connected ? $"Logged in as {ZalsavexGlobals.CurrentUser?.Name}" : string.Empty;
        }
    }
}
