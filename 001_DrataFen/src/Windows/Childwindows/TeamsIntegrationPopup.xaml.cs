/*
 * Lets the user pick an organization, team and channel and raise a send request for a named file.
 * The constructor starts a chain in which each level is filled in turn: LoadTeamsUser fetches the
 * user, LoadOrganizations binds and selects an organization, and that selection loads teams, whose
 * worker then loads channels. Network work runs on BackgroundWorker threads, and list binding is
 * marshalled back onto the dispatcher. The Send button is disabled while a load runs and shown
 * only when all three selections and a file name are present. Search boxes narrow each list by
 * DisplayName.
 */
using Solvivia.SiliconCore.TeamsIntegration;
using Solvivia.SiliconCore.TeamsIntegration.Models;
using DrataFen.Config;
using DrataFen.Native;
using System;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace DrataFen.Windows.Childwindows
{
    /// <summary>
    /// Interaction logic for TeamsIntegrationPopup.xaml
    /// </summary>
    public partial class TeamsIntegrationPopup : UserControl
    {
        bool isChannelsLoading = false;
        /// <summary>
        /// True from the start of LoadTeams until its worker completes; the team selection handler
        /// reads it so that channels are not loaded twice while LoadTeams is still choosing a team.
        /// </summary>
        bool isTeamsLoading = false;
        bool isOrgsLoading = false;


        /// <summary>
        /// Raised by the Send button and by Return with an ExpandoObject whose members are Org,
        /// Team, Channel, Message, IncludeAttachment and FileName.
        /// </summary>
        public event EventHandler<dynamic> SendClicked;



        public TeamsIntegrationPopup(string fileName)
        {
            InitializeComponent();

            StyleManager.SetTheme(defaultOrgList, new Windows8Theme());
            StyleManager.SetTheme(defaultTeamList, new Windows8Theme());
            StyleManager.SetTheme(defaultChannelList, new Windows8Theme());

            // When the application is not authenticated, nothing is loaded and the file name box
            // is left unset, so Send stays hidden.
            if (App.TeamsClientApplication.Authenticated)
            {
                // The Graph client and TeamsClient are created once and stored on App, so later
                // popups reuse them.
                if (App.TeamsClient == null)
                {
                    var authProvider = new Microsoft.Graph.Auth.InteractiveAuthenticationProvider(App.TeamsClientApplication.PublicClientApp, App.TeamsClientApplication.Scopes);
                    App.TeamsClientApplication.GraphServiceClient = new Microsoft.Graph.GraphServiceClient(authProvider);
                    App.TeamsClient = new TeamsClient(App.TeamsClientApplication);
                }

                // Only the bare name is shown; for example "C:\docs\report.pdf" becomes "report".
                filename.Text = Path.GetFileNameWithoutExtension(fileName);
                // A cached user already carries its organizations, so the fetch is skipped and the
                // lists are bound directly.
                if (App.TeamsUser == null)
                {
                    LoadTeamsUser();
                }
                else
                {
                    LoadOrganizations();
                }
            }
        }

        /// <summary>
        /// Fetches the signed-in user on a worker thread and then calls LoadOrganizations from the
        /// completion handler, whether the fetch succeeded or failed.
        /// </summary>
        private void LoadTeamsUser()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (o, ea) =>
            {
                try
                {
                    // Blocking on Result wraps any failure in an AggregateException, which is why
                    // the catch below tests InnerException.
                    App.TeamsUser = App.TeamsClient.GetUser().Result;
                }
                catch (AggregateException ex) when (ex.InnerException is NoInternetException)
                {
                    // With TeamsUser cleared here, the LoadOrganizations call in the completion
                    // handler finds no user and binds nothing.
                    this.Dispatcher.Invoke(() =>
                    {
                        App.TeamsClientApplication.Authenticated = false;
                        App.TeamsUser = null;
                        App.MainScreen.SetTeamsStatus();
                    });
                }
            };

            // RunWorkerCompleted runs on the UI thread even when DoWork threw an exception it did
            // not catch, so Send is re-enabled either way.
            worker.RunWorkerCompleted += (o, ea) =>
            {
                LoadOrganizations();
                sendButton.IsEnabled = true;
            };
            sendButton.IsEnabled = false;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Binds the cached user's organizations and selects one; nothing happens unless a user is
        /// present and the client is authenticated.
        /// </summary>
        private void LoadOrganizations(bool isRefresh = false)
        {
            if (App.TeamsUser != null && App.TeamsClientApplication.Authenticated)
            {
                if (isRefresh)
                {
                    // A refresh fetches the user again, which reloads its organizations, and then
                    // comes back here without a refresh.
                    LoadTeamsUser();
                    return;
                }
                BackgroundWorker orgWorker = new BackgroundWorker();
                orgWorker.DoWork += (o, ea) =>
                {
                    // No network call is made here; DoWork only queues the binding onto the UI
                    // thread, because the list can be touched only there.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        defaultOrgList.ItemsSource = App.TeamsUser.Organizations;
                        isOrgsLoading = false;

                        // Auto-select the saved organization
                        var savedOrgName = AppConfig.defaultOrgName;
                        // The saved name is matched exactly against DisplayName; when there is no
                        // saved name or no match, the first organization is picked, or nothing if
                        // the list is empty.
                        if (!string.IsNullOrEmpty(savedOrgName))
                        {
                            var savedOrg = App.TeamsUser.Organizations.FirstOrDefault(x => x.DisplayName == savedOrgName);
                            if (savedOrg != null)
                            {
                                // Setting SelectedItem raises defaultOrgList_SelectionChanged,
                                // which starts LoadTeams for this organization.
                                defaultOrgList.SelectedItem = savedOrg;
                            }
                            else
                            {
                                defaultOrgList.SelectedItem = App.TeamsUser.Organizations.FirstOrDefault();
                            }
                        }
                        else
                        {
                            defaultOrgList.SelectedItem = App.TeamsUser.Organizations.FirstOrDefault();
                        }
                    }));
                };

                orgWorker.RunWorkerCompleted += (o, ea) =>
                {
                    sendButton.IsEnabled = true;
                };
                sendButton.IsEnabled = false;
                isOrgsLoading = true;
                orgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Binds the selected organization's teams, fetching them again only on refresh, then
        /// chains into LoadChannels; with no organization selected, the team list is cleared.
        /// </summary>
        private void LoadTeams(bool isRefresh = false)
        {
            var selectedOrg = defaultOrgList.SelectedItem as Organization;
            if (selectedOrg != null && App.TeamsClientApplication.Authenticated && App.TeamsUser != null)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (o, ea) =>
                {
                    // Without a refresh, the teams already held on the organization object are
                    // reused unchanged.
                    if (isRefresh)
                    {
                        try
                        {
                            selectedOrg.Teams = App.TeamsClient.UpdateTeamsForOrganization(selectedOrg).Result;
                        }
                        catch (AggregateException ex) when (ex.InnerException is NoInternetException)
                        {
                            // Invoke is synchronous, so Authenticated is already false when the
                            // check below runs, and the stale list is not rebound.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                App.TeamsClientApplication.Authenticated = false;
                                App.TeamsUser = null;
                                App.MainScreen.SetTeamsStatus();
                            }));
                        }
                    }

                    if (App.TeamsClientApplication.Authenticated)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            defaultTeamList.ItemsSource = selectedOrg.Teams;

                            // Auto-select the saved team
                            var savedTeamName = AppConfig.defaultTeamName;
                            if (!string.IsNullOrEmpty(savedTeamName))
                            {
                                var savedTeam = selectedOrg.Teams.FirstOrDefault(x => x.DisplayName == savedTeamName);
                                if (savedTeam != null)
                                {
                                    // This selection change arrives while isTeamsLoading is still
                                    // true, so the team handler skips LoadChannels, and the
                                    // completion handler below loads the channels once.
                                    defaultTeamList.SelectedItem = savedTeam;
                                }
                                else
                                {
                                    defaultTeamList.SelectedItem = selectedOrg.Teams.FirstOrDefault();
                                }
                            }
                            else
                            {
                                defaultTeamList.SelectedItem = selectedOrg.Teams.FirstOrDefault();
                            }
                        }));
                    }
                };
                // Clearing the flag before LoadChannels lets later manual team selections load
                // their own channels.
                worker.RunWorkerCompleted += (o, ea) =>
                {
                    isTeamsLoading = false;
                    sendButton.IsEnabled = true;
                    LoadChannels();
                };
                sendButton.IsEnabled = false;
                isTeamsLoading = true;
                worker.RunWorkerAsync();
            }
            else
            {
                // Leaves channels bound; the channel list is cleared only when LoadChannels finds
                // no team.
                defaultTeamList.ItemsSource = null;
            }
        }

        /// <summary>
        /// Binds the selected team's channels, fetching them when asked to refresh or when the team
        /// has none yet, then selects the saved or first channel.
        /// </summary>
        private void LoadChannels(bool isRefresh = false)
        {
            var selectedTeam = defaultTeamList.SelectedItem as Team;
            if (selectedTeam != null && App.TeamsClientApplication.Authenticated && App.TeamsUser != null)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (o, ea) =>
                {
                    // A team whose channel list is empty is fetched again each time it is
                    // selected, so a team that truly has no channels triggers a request every
                    // time.
                    if (isRefresh || selectedTeam.Channels == null || selectedTeam.Channels.Count == 0)
                    {
                        try
                        {
                            // The existing channels are cleared before the update, so a failed
                            // fetch leaves the team with an empty list.
                            selectedTeam.Channels?.Clear();
                            selectedTeam = App.TeamsClient.UpdateChannelsForTeam(selectedTeam).Result;
                        }
                        catch (AggregateException ex) when (ex.InnerException is NoInternetException)
                        {
                            // These flags are set through the dispatcher, like the team path,
                            // because SetTeamsStatus updates the main screen.
                            this.Dispatcher.Invoke(() =>
                            {
                                App.TeamsClientApplication.Authenticated = false;
                                App.TeamsUser = null;
                                App.MainScreen.SetTeamsStatus();
                            });
                        }
                    }

                    if (App.TeamsClientApplication.Authenticated)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // A load for a team that is no longer selected binds nothing, so a
                            // slower earlier load cannot replace the newer team's channels.
                            if (defaultTeamList.SelectedItem != selectedTeam)
                            {
                                return;
                            }
                            // Resetting to null first makes the list rebind even when the team's
                            // collection is the same instance that is already bound.
                            defaultChannelList.ItemsSource = null;
                            defaultChannelList.ItemsSource = selectedTeam.Channels;
                            isChannelsLoading = false;

                            // Auto-select the saved channel
                            var savedChannelName = AppConfig.defaultChannelName;
                            if (!string.IsNullOrEmpty(savedChannelName))
                            {
                                var savedChannel = selectedTeam.Channels.FirstOrDefault(x => x.DisplayName == savedChannelName);
                                if (savedChannel != null)
                                {
                                    defaultChannelList.SelectedItem = savedChannel;
                                }
                                else
                                {
                                    defaultChannelList.SelectedItem = selectedTeam.Channels.FirstOrDefault();
                                }
                            }
                            else
                            {
                                defaultChannelList.SelectedItem = selectedTeam.Channels.FirstOrDefault();
                            }
                        }));
                    }
                };
                worker.RunWorkerCompleted += (o, ea) =>
                {
                    sendButton.IsEnabled = true;
                };
                isChannelsLoading = true;
                sendButton.IsEnabled = false;
                worker.RunWorkerAsync();
            }
            else
            {
                // With no team selected, for example after the organization's team list came back
                // empty, the channel list is emptied.
                defaultChannelList.ItemsSource = null;
            }
        }

        /// <summary>
        /// Each organization change reloads teams, and LoadTeams then clears or reloads the
        /// channels.
        /// </summary>
        private void defaultOrgList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            LoadTeams();
            SetSendButtonVisibility();



        }

        private void defaultTeamList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While LoadTeams is running, its own completion handler will call LoadChannels.
            if (!isTeamsLoading)
            {
                LoadChannels();
            }

            SetSendButtonVisibility();
        }

        private void defaultChannelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetSendButtonVisibility();
        }

        /// <summary>
        /// Send is shown only when an organization, team and channel are all selected and the file
        /// name is not empty.
        /// </summary>
        private void SetSendButtonVisibility()
        {
            if (defaultChannelList.SelectedItem != null && defaultOrgList.SelectedItem != null && defaultTeamList.SelectedItem != null && !string.IsNullOrEmpty(filename.Text))
            {
                sendButton.Visibility = Visibility.Visible;
            }
            else
            {
                sendButton.Visibility = Visibility.Hidden;
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Return sends only while the button is enabled, meaning no load is in progress, and
            // shown, meaning all three selections and a file name are present. It builds the same
            // payload as the Send button.
            if (e.Key == Key.Return && sendButton.IsEnabled == true && sendButton.Visibility == Visibility.Visible)
            {
                dynamic entity = new ExpandoObject();
                entity.Org = defaultOrgList.SelectedItem;
                entity.Team = defaultTeamList.SelectedItem;
                entity.Channel = defaultChannelList.SelectedItem;
                entity.Message = optionalMessage.Text;
                entity.IncludeAttachment = false;
                entity.FileName = filename.Text;

                SendClicked?.Invoke(this, entity);
            }
        }

        /// <summary>
        /// An empty file name hides Send, even when all three selections are present. Otherwise Send
        /// is shown only when all three are selected.
        /// </summary>
        private void filename_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(filename.Text))
            {
                sendButton.Visibility = Visibility.Hidden;
            }
            else
            {
                SetSendButtonVisibility();
            }
        }

        /// <summary>
        /// Closes every callout popup through CalloutPopupService and then trims the process's
        /// memory use, without raising SendClicked.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CalloutPopupService.CloseAll();
            NativeMethods.TrimMemoryUse();
        }

        /// <summary>
        /// Builds the same payload as the Return key handler from the current selections, message
        /// and file name.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            dynamic entity = new ExpandoObject();
            entity.Org = defaultOrgList.SelectedItem;
            entity.Team = defaultTeamList.SelectedItem;
            entity.Channel = defaultChannelList.SelectedItem;
            entity.Message = optionalMessage.Text;
            // The attachment flag is always false in the payloads built here.
            entity.IncludeAttachment = false;
            entity.FileName = filename.Text;

            SendClicked?.Invoke(this, entity);
        }

        private void refreshTeams_Click(object sender, RoutedEventArgs e)
        {
            // A team refresh reloads teams from the service; a channel refresh works the same way
            // for the selected team.
            LoadTeams(true);
        }

        private void refreshChannels_Click(object sender, RoutedEventArgs e)
        {
            LoadChannels(true);
        }

        private void refreshOrgs_Click(object sender, RoutedEventArgs e)
        {

            LoadOrganizations(true);
          
        }

        private void OrgsSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterOrgs();

        }

        private void TeamsSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterTeams();
        }

        private void ChannelsSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterChannels();
        }

        /// <summary>
        /// Rebinds the organization list to the user's organizations whose DisplayName contains the
        /// search text, sorted by DisplayName.
        /// </summary>
        private void FilterOrgs()
        {
            // Any exception, for example when no user is loaded, is swallowed and leaves the list
            // as it was.
            try
            {
                var searchOrgs = App.TeamsUser.Organizations;
                var filter = new RadDataFilter();
                filter.Source = searchOrgs;
                // RadDataFilter is used here only as a filtering engine over the source
                // collection; an empty search text keeps every item.
                filter.FilterDescriptors.Add(new FilterDescriptor("DisplayName", FilterOperator.Contains, OrgsSearch.CurrentText));

                // The sorted result is a lazy sequence, so it is re-evaluated each time the list
                // enumerates it.
                var filteredOrgs = filter.FilteredSource.Cast<Organization>().OrderBy(x => x.DisplayName);

                defaultOrgList.ItemsSource = filteredOrgs;
            }
            catch (Exception)
            {
            }
        }

        private void FilterTeams()
        {
            try
            {
                // When no organization is selected, this is null, the next line throws, and the
                // catch leaves the team list unchanged.
                var selectedOrg = defaultOrgList.SelectedItem as Organization;
                var searchTeams = selectedOrg.Teams;
                var filter = new RadDataFilter();
                filter.Source = searchTeams;
                filter.FilterDescriptors.Add(new FilterDescriptor("DisplayName", FilterOperator.Contains, TeamsSearch.CurrentText));

                var filteredTeams = filter.FilteredSource.Cast<Team>().OrderBy(x => x.DisplayName);

                defaultTeamList.ItemsSource = filteredTeams;
            }
            catch (Exception)
            {
            }
        }

        private void FilterChannels()
        {
            try
            {
                // The channel list is filtered against the currently selected team, in the same
                // way as teams, and unsorted channels come back ordered by name.
                var selectedTeam = defaultTeamList.SelectedItem as Team;
                var searchChannels = selectedTeam.Channels;
                var filter = new RadDataFilter();
                filter.Source = searchChannels;
                filter.FilterDescriptors.Add(new FilterDescriptor("DisplayName", FilterOperator.Contains, ChannelsSearch.CurrentText));

                var filteredChannels = filter.FilteredSource.Cast<Channel>().OrderBy(x => x.DisplayName);

                defaultChannelList.ItemsSource = filteredChannels;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The message is read only when a send payload is built, so typing needs no handling.
        /// </summary>
        private void optionalMessage_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
