/*
 * Lets the user pick a default organization, team and channel from their Teams account and stores
 * the chosen display names in AppConfig. Loading cascades: the user is fetched, its organizations
 * are bound and one is selected, and that selection change loads the organization's teams, whose
 * selection in turn loads the team's channels. Each load runs on a BackgroundWorker, shows a busy
 * indicator and disables Save and Cancel until it completes, then re-applies its list's search
 * filter. A NoInternetException from the client marks the shared App state unauthenticated and
 * clears App.TeamsUser, which stops the later load steps. Each pre-selection prefers the saved
 * name and falls back to the alphabetically first item.
 */
using Solvivia.SiliconCore.TeamsIntegration;
using Solvivia.SiliconCore.TeamsIntegration.Models;
using DrataFen.Config;
using DrataFen.Native;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Graph.Auth;

namespace DrataFen.Windows.Childwindows
{
	public partial class TeamsIntegrationInitial : ChildWindow
	{
		/// <summary>
		/// Widens the main window's resize options while this child window is open; Save and Cancel
		/// set them back. Nothing loads unless the shared client application is already
		/// authenticated. The Graph client and TeamsClient are kept on App once built, so reopening
		/// the window reuses them, and the user fetch is skipped when App.TeamsUser is already
		/// cached.
		/// </summary>
		public TeamsIntegrationInitial()
		{
			InitializeComponent();
			SetWidthAndHeight();
			App.MainScreen.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
			App.MainScreen.ResizeBorderThickness = new Thickness(2);

			if (App.TeamsClientApplication.Authenticated)
			{
				if (App.TeamsClient == null)
				{
					InteractiveAuthenticationProvider authProvider = new InteractiveAuthenticationProvider(App.TeamsClientApplication.PublicClientApp, App.TeamsClientApplication.Scopes);
					App.TeamsClientApplication.GraphServiceClient = new Microsoft.Graph.GraphServiceClient(authProvider);
					App.TeamsClient = new Solvivia.SiliconCore.TeamsIntegration.Models.TeamsClient(App.TeamsClientApplication);
				}

				if (App.TeamsUser == null)
				{
					LoadTeamsUser();
				}
				else
				{
					LoadOrganizations();
				}
			}
			this.Closing += TeamsIntegrationInitial_Closing;
		}

		/// <summary>
		/// Trims process memory whenever the window closes, whichever button closed it.
		/// </summary>
		private void TeamsIntegrationInitial_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			NativeMethods.TrimMemoryUse();
		}
		
		/// <summary>
		/// Each flag is set when its load starts and cleared once its list has been bound on the UI
		/// thread; when a lost connection skips the binding, the team and channel flags stay set.
		/// </summary>
		private bool isChannelsLoading = false;
		private bool isTeamsLoading = false;
		private bool isOrgsLoading = false;

		/// <summary>
		/// Only enables scroll-into-view on the three lists, so the ScrollIntoView calls in the
		/// filter methods can bring a saved default into view.
		/// </summary>
		private void SetWidthAndHeight()
		{
			defaultOrgList.IsScrollIntoViewEnabled = true;
			defaultTeamList.IsScrollIntoViewEnabled = true;
			defaultChannelList.IsScrollIntoViewEnabled = true;

		}

		/// <summary>
		/// Each of these handlers rebuilds its list's filtered, sorted view from the current source
		/// collection.
		/// </summary>
		public void OrgCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			FilterOrgs();
		}
		public void TeamCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			FilterTeams();
		}
		public void ChannelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			FilterChannels();
		}
		
		/// <summary>
		/// Blocks on the client task inside the worker, so task failures arrive wrapped in
		/// AggregateException. Completion always calls LoadOrganizations, which does nothing if the
		/// fetch left App.TeamsUser null or the app unauthenticated.
		/// </summary>
		private void LoadTeamsUser()
		{
			var backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += delegate (object o, DoWorkEventArgs ea)
			{
				try
				{
					App.TeamsUser = App.TeamsClient.GetUser(false).Result;
				}
				catch (AggregateException ex) when (ex.InnerException is NoInternetException)
				{
					// App state and the main screen status belong to the UI thread, so the reset
					// is marshalled through the dispatcher; any other exception ends DoWork and
					// goes to the completion handler's event args while the buttons are still
					// re-enabled.
					this.Dispatcher.Invoke(() =>
					{
						App.TeamsClientApplication.Authenticated = false;
						App.TeamsUser = null;
						App.MainScreen.SetTeamsStatus();
					});
				}
			};
			backgroundWorker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs ea)
			{
				loadingTeamsBusyIndicator.IsBusy = false;
				saveButton.IsEnabled = true;
				cancelButton.IsEnabled = true;
				LoadOrganizations();
			};
			// Save and Cancel are disabled before the worker starts, so neither can run mid-fetch.
			loadingTeamsBusyIndicator.IsBusy = true;
			saveButton.IsEnabled = false;
			cancelButton.IsEnabled = false;
			backgroundWorker.RunWorkerAsync();
		}
		
		/// <summary>
		/// Without a refresh nothing is fetched here: organizations come with App.TeamsUser, and
		/// DoWork only marshals the binding to the UI thread. Setting SelectedItem raises
		/// defaultOrgList_SelectionChanged, which starts LoadTeams before this worker completes.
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
				var backgroundWorker = new BackgroundWorker();

				backgroundWorker.DoWork += delegate (object o, DoWorkEventArgs ea)
				{
					this.Dispatcher.Invoke(() =>
					{
						defaultOrgList.ItemsSource = App.TeamsUser.Organizations;
						isOrgsLoading = false;

						var savedOrgName = AppConfig.defaultOrgName;
						if (!string.IsNullOrEmpty(savedOrgName))
						{
							// Matching is by DisplayName, the only thing Save stores; with
							// duplicate names the first in list order wins, since OrderBy keeps
							// equal keys in their original order.
							Organization org = App.TeamsUser.Organizations.OrderBy(x => x.DisplayName).FirstOrDefault(x => x.DisplayName == savedOrgName);
							if (org != null)
							{
								defaultOrgList.SelectedItem = org;
							}
							else
							{
								// Example: a saved name "Sales" with organizations "Zeta" and
								// "Alpha" present falls back to "Alpha".
								defaultOrgList.SelectedItem = App.TeamsUser.Organizations.OrderBy(x => x.DisplayName).FirstOrDefault();
							}
						}
						else
						{
							defaultOrgList.SelectedItem = App.TeamsUser.Organizations.OrderBy(x => x.DisplayName).FirstOrDefault();
						}
					});
				};

				backgroundWorker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs ea)
				{
					orgBusy.IsBusy = false;
					saveButton.IsEnabled = true;
					cancelButton.IsEnabled = true;
					// Rebinds the list to the sorted view filtered by whatever is in the search
					// box.
					FilterOrgs();
				};

				orgBusy.IsBusy = true;
				isOrgsLoading = true;
				saveButton.IsEnabled = false;
				cancelButton.IsEnabled = false;
				backgroundWorker.RunWorkerAsync();
			}
		}
		/// <summary>
		/// The organization is read on the UI thread before the worker starts, so the worker keeps
		/// using it even if the selection changes meanwhile. Without a refresh the already loaded
		/// organization.Teams is bound as is; a refresh replaces it from the client first. With no
		/// organization selected or the app signed out, the team list is emptied instead.
		/// </summary>
		private void LoadTeams(bool isRefresh = false)
		{
			Organization organization = (Organization)defaultOrgList.SelectedItem;
			if (organization != null && App.TeamsClientApplication.Authenticated && App.TeamsUser != null)
			{
				var backgroundWorker = new BackgroundWorker();

				backgroundWorker.DoWork += delegate (object o, DoWorkEventArgs ea)
				{
					if (isRefresh)
					{
						try
						{
							organization.Teams = App.TeamsClient.UpdateTeamsForOrganization(organization).Result;
						}
						catch (AggregateException ex) when (ex.InnerException is NoInternetException)
						{
							this.Dispatcher.Invoke(() =>
							{
								App.TeamsClientApplication.Authenticated = false;
								App.TeamsUser = null;
								App.MainScreen.SetTeamsStatus();
							});
						}
					}

					// Checked again because a lost connection during the refresh has just cleared
					// authentication; then nothing is bound.
					if (App.TeamsClientApplication.Authenticated)
					{
						this.Dispatcher.Invoke(() =>
						{
							defaultTeamList.ItemsSource = organization.Teams;
							isTeamsLoading = false;
							// Initialize teams
							var savedTeamName = AppConfig.defaultTeamName;
							if (!string.IsNullOrEmpty(savedTeamName))
							{
								Team team = organization.Teams.FirstOrDefault(x => x.DisplayName == savedTeamName);
								if (team != null)
								{
									// Selecting raises defaultTeamList_SelectionChanged, which
									// starts LoadChannels for this team.
									defaultTeamList.SelectedItem = team;
								}
								else
								{
									defaultTeamList.SelectedItem = organization.Teams.OrderBy(x => x.DisplayName).FirstOrDefault();
								}
							}
							else
							{
								defaultTeamList.SelectedItem = organization.Teams.OrderBy(x => x.DisplayName).FirstOrDefault();
							}
						});
					}
				};

				backgroundWorker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs ea)
				{
					teamBusy.IsBusy = false;
					saveButton.IsEnabled = true;
					cancelButton.IsEnabled = true;
					FilterTeams();
				};

				teamBusy.IsBusy = true;
				isTeamsLoading = true;
				saveButton.IsEnabled = false;
				cancelButton.IsEnabled = false;
				backgroundWorker.RunWorkerAsync();
			}
			else
			{
				defaultTeamList.ItemsSource = null;
			}
		}
		
		/// <summary>
		/// Channels are fetched only on refresh or when the team has none yet, so revisiting a team
		/// reuses its cached channels, while a team with zero channels is fetched again on every
		/// selection.
		/// </summary>
		private void LoadChannels(bool isRefresh = false)
		{
			Team team = (Team)defaultTeamList.SelectedItem;
			if (team != null && App.TeamsClientApplication.Authenticated && App.TeamsUser != null)
			{
				var backgroundWorker = new BackgroundWorker();

				backgroundWorker.DoWork += delegate (object o, DoWorkEventArgs ea)
				{
					if ((isRefresh || team.Channels == null || team.Channels.Count == 0))
					{
						try
						{
							// Clearing first means a failed fetch leaves the team with no channels
							// rather than stale ones; team then holds the instance the client
							// returns, which the selection check below compares by reference.
							team.Channels?.Clear();
							team = App.TeamsClient.UpdateChannelsForTeam(team).Result;
						}
						catch (AggregateException ex) when (ex.InnerException is NoInternetException)
						{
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
						this.Dispatcher.Invoke(() =>
						{
							// A load for a team that is no longer selected binds nothing, so a
							// slower earlier load cannot replace the newer team's channels.
							if (defaultTeamList.SelectedItem != team)
							{
								return;
							}
							// Resetting to null first makes the control rebind even when
							// team.Channels is the same list object that was just cleared and
							// refilled.
							defaultChannelList.ItemsSource = null;
							defaultChannelList.ItemsSource = team.Channels;
							isChannelsLoading = false;
							// Initialize channels
							var savedChannelName = AppConfig.defaultChannelName;
							if (!string.IsNullOrEmpty(savedChannelName))
							{
								Channel channel = team.Channels.FirstOrDefault(x => x.DisplayName == savedChannelName);
								if (channel != null)
								{
									defaultChannelList.SelectedItem = channel;
								}
								else
								{
									defaultChannelList.SelectedItem = team.Channels.OrderBy(x => x.DisplayName).FirstOrDefault();
								}
							}
							else
							{
								defaultChannelList.SelectedItem = team.Channels.OrderBy(x => x.DisplayName).FirstOrDefault();
							}
						});
					}
				};

				backgroundWorker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs ea)
				{
					channelBusy.IsBusy = false;
					saveButton.IsEnabled = true;
					cancelButton.IsEnabled = true;
					FilterChannels();
				};

				channelBusy.IsBusy = true;
				isChannelsLoading = true;
				saveButton.IsEnabled = false;
				cancelButton.IsEnabled = false;
				backgroundWorker.RunWorkerAsync();
			}
			else
			{
				defaultChannelList.ItemsSource = null;
			}
		}

		/// <summary>
		/// Each org selection, including the automatic one in LoadOrganizations, loads that
		/// organization's teams.
		/// </summary>
		private void defaultOrgList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			LoadTeams();
		}

		private void defaultTeamList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			LoadChannels();
		}
		/// <summary>
		/// The channel selection is only read when Save is clicked.
		/// </summary>
		private void defaultChannelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// The search box is cleared first so the reloaded list is not narrowed by old text; an
		/// organization refresh refetches the whole user.
		/// </summary>
		private void refreshOrgs_Click(object sender, RoutedEventArgs e)
		{
			OrgsSearch.CurrentText = string.Empty;
			LoadOrganizations(true);
		}
		private void refreshTeams_Click(object sender, RoutedEventArgs e)
		{
			TeamsSearch.CurrentText = string.Empty;
			LoadTeams(true);
		}
		/// <summary>
		/// A channel refresh refetches even when the team's channels are already cached.
		/// </summary>
		private void refreshChannels_Click(object sender, RoutedEventArgs e)
		{
			ChannelsSearch.CurrentText = string.Empty;
			LoadChannels(true);
		}
		private void OrgsSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			FilterOrgs();
		}
		/// <summary>
		/// Builds a throwaway RadDataFilter over the organizations, keeps those whose DisplayName
		/// contains the search text and binds them sorted by name. The sorted sequence is lazy
		/// LINQ, so it is re-evaluated each time it is enumerated. When a default name is saved,
		/// the list scrolls to that organization. Any exception, such as from a null App.TeamsUser,
		/// ends the method without rethrowing.
		/// </summary>
		void FilterOrgs()
		{
			try
			{
				List<Organization> listItems = App.TeamsUser.Organizations;
				RadDataFilter dataFilter = new RadDataFilter();
				dataFilter.Source = listItems;
				dataFilter.FilterDescriptors.Add(new FilterDescriptor("DisplayName", FilterOperator.Contains, OrgsSearch.CurrentText));
				var orderedSource = dataFilter.FilteredSource.Cast<Organization>().OrderBy(x => x.DisplayName);
				if (!string.IsNullOrEmpty(AppConfig.defaultOrgName))
				{
					Organization org = orderedSource.FirstOrDefault(x => x.DisplayName == AppConfig.defaultOrgName);
					defaultOrgList.ItemsSource = orderedSource;
					if (defaultOrgList != null)
					{
						defaultOrgList.ScrollIntoView(org);
					}
				}
				else
				{
					defaultOrgList.ItemsSource = orderedSource;
				}
			}
			catch (Exception ex)
			{

			}
		}
		private void TeamsSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			FilterTeams();
		}
		/// <summary>
		/// Filters the selected organization's teams the same way; with no organization selected,
		/// reading org.Teams throws before ItemsSource is touched, so the list stays as it was.
		/// </summary>
		void FilterTeams()
		{
			try
			{

				Organization org = defaultOrgList.SelectedItem as Organization;
				List<Team> listItems = org.Teams;
				RadDataFilter dataFilter = new RadDataFilter();
				dataFilter.Source = listItems;
				dataFilter.FilterDescriptors.Add(new FilterDescriptor("DisplayName", FilterOperator.Contains, TeamsSearch.CurrentText));
				var orderedSource = dataFilter.FilteredSource.Cast<Team>().OrderBy(x => x.DisplayName);
				if (!string.IsNullOrEmpty(AppConfig.defaultTeamName))
				{
					// Initialize teams
					Team team = orderedSource.FirstOrDefault(x => x.DisplayName == AppConfig.defaultTeamName);
					defaultTeamList.ItemsSource = orderedSource;
					if (team != null)
					{
						defaultTeamList.ScrollIntoView(team);
					}
				}
				else
				{
					defaultTeamList.ItemsSource = orderedSource;
				}
			}
			catch(Exception ex)
			{

			}
		}
		private void ChannelsSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			FilterChannels();
		}
		/// <summary>
		/// Filters the selected team's channels the same way; runs after every channel load and
		/// every search edit.
		/// </summary>
		void FilterChannels()
		{
			try
			{
				Team team = defaultTeamList.SelectedItem as Team;
				List<Channel> listItems = team.Channels;
				RadDataFilter dataFilter = new RadDataFilter();
				dataFilter.Source = listItems;
				dataFilter.FilterDescriptors.Add(new FilterDescriptor("DisplayName", FilterOperator.Contains, ChannelsSearch.CurrentText));
				var orderedSource = dataFilter.FilteredSource.Cast<Channel>().OrderBy(x => x.DisplayName);
				if (!string.IsNullOrEmpty(AppConfig.defaultChannelName))
				{
					Channel channel = orderedSource.FirstOrDefault(x => x.DisplayName == AppConfig.defaultChannelName);
					defaultChannelList.ItemsSource = orderedSource;
					if (defaultChannelList != null)
					{
						defaultChannelList.ScrollIntoView(channel);
					}
				}
				else
				{
					defaultChannelList.ItemsSource = orderedSource;
				}
			}
			catch(Exception ex)
			{

			}
		}
		/// <summary>
		/// Closes without touching AppConfig and restores the main window's resize settings changed
		/// in the constructor.
		/// </summary>
		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
			App.MainScreen.ResizeMode = System.Windows.ResizeMode.CanMinimize;
			App.MainScreen.ResizeBorderThickness = new Thickness(0);
		}

		/// <summary>
		/// Stores only display names, and an empty string for a list without a selection. Example:
		/// with no channel selected "" is saved, and the next LoadChannels skips the name lookup
		/// and selects the first channel by name.
		/// </summary>
		private void saveButton_Click(object sender, RoutedEventArgs e)
		{
			if (defaultOrgList.SelectedItem != null)
			{
				AppConfig.defaultOrgName = ((Organization)defaultOrgList.SelectedItem).DisplayName;
			}
			else
			{
				AppConfig.defaultOrgName = "";
			}

			if (defaultTeamList.SelectedItem != null)
			{
				AppConfig.defaultTeamName = ((Team)defaultTeamList.SelectedItem).DisplayName;
			}
			else
			{
				AppConfig.defaultTeamName = "";
			}

			if (defaultChannelList.SelectedItem != null)
			{
				AppConfig.defaultChannelName = ((Channel)defaultChannelList.SelectedItem).DisplayName;
			}
			else
			{
				AppConfig.defaultChannelName = "";
			}
			App.MainScreen.ResizeMode = System.Windows.ResizeMode.CanMinimize;
			App.MainScreen.ResizeBorderThickness = new Thickness(0);
			Close();
		}
	}
}
