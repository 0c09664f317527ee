using DrataFen.Zalsavex.Classes;
using DrataFen.Zalsavex.ViewModels;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using ZALSAVEX.CallApplication.OutlookAddin.Models;

namespace DrataFen.Zalsavex.Windows.Popups
{
    /// <summary>
    /// Form for a new report, shown in a callout over the recording. The form lives on in
    /// ZalsavexGlobals.CreateNewMeldingViewModel, so "add another capture" and reopening continue it.
    /// </summary>
    public partial class CreateNewMelding : UserControl
    {
        /// <summary>
        /// Carries the request body; the window closes and ZalsavexSender sends it.
        /// </summary>
        public event EventHandler<CallAddViewModel> SendClicked;
        public event EventHandler AddAnotherClicked;
        public event EventHandler CloseButtonClicked;

        private readonly CreateNewMeldingViewModel viewModel;
        private bool loading;

        public CreateNewMelding(System.Drawing.Bitmap bitmap, bool asGif, string actualSavedPath)
        {
            InitializeComponent();
            var previous = ZalsavexGlobals.CreateNewMeldingViewModel;
            if (previous is null)
            {
                viewModel = new CreateNewMeldingViewModel(bitmap, asGif, actualSavedPath);
            }
            else if (previous.ImagesWithFilenames.LastOrDefault()?.ActualSavedPath == actualSavedPath)
            {
                // The same capture again (the popup was closed and reopened): nothing is added.
                viewModel = new CreateNewMeldingViewModel(previous);
            }
            else
            {
                viewModel = new CreateNewMeldingViewModel(previous, bitmap, asGif, actualSavedPath);
            }
            Start(previous is null || previous.Sources is null);
        }

        public CreateNewMelding(MemoryStream mp4, string fileName, string actualSavedPath)
        {
            InitializeComponent();
            var previous = ZalsavexGlobals.CreateNewMeldingViewModel;
            if (previous is null)
            {
                viewModel = new CreateNewMeldingViewModel(mp4, fileName, actualSavedPath);
            }
            else if (previous.ImagesWithFilenames.LastOrDefault()?.ActualSavedPath == actualSavedPath)
            {
                viewModel = new CreateNewMeldingViewModel(previous);
            }
            else
            {
                viewModel = new CreateNewMeldingViewModel(previous, mp4, fileName, actualSavedPath);
            }
            Start(previous is null || previous.Sources is null);
        }

        /// <summary>
        /// A new form loads the lists and the defaults; a continued one already shares them, unless
        /// its first load failed and left them null, in which case it loads them again.
        /// </summary>
        private async void Start(bool newForm)
        {
            ZalsavexGlobals.CreateNewMeldingViewModel = viewModel;
            // Binding the selections raises SelectionChanged, which must not reload anything here.
            loading = true;
            DataContext = viewModel;
            loading = false;
            if (newForm)
            {
                await Load(SetDefaults);
            }
        }

        private async Task SetDefaults()
        {
            await viewModel.RefreshObservableCollections();
            viewModel.TrySetDefaults();
            // The logged-in user reports; only support users may pick another reporter, assignee
            // or status.
            viewModel.ReportedBy = viewModel.CallApplicationUsers.FirstOrDefault(x => x.Id == ZalsavexGlobals.CurrentUserId);
            viewModel.CanEditReportedBy = ZalsavexGlobals.CurrentUserHasSupplierOrZalsavexSupportRight;
            viewModel.CanEditAssignedTo = ZalsavexGlobals.CurrentUserHasSupplierOrZalsavexSupportRight;
            viewModel.CanEditStatus = ZalsavexGlobals.CurrentUserHasSupplierOrZalsavexSupportRight;
            await viewModel.LoadVersions();
        }

        /// <summary>
        /// Runs web service work under the busy indicator. The selection handlers stay quiet
        /// meanwhile, since replaced lists and cleared selections raise SelectionChanged too.
        /// </summary>
        private async Task Load(Func<Task> work)
        {
            loading = true;
            busyIndicator.IsBusy = true;
            try
            {
                await work();
            }
            catch (HttpRequestException ex)
            {
                MessageBox.Show($"Could not load from ZALSAVEX meldingen: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                busyIndicator.IsBusy = false;
                loading = false;
            }
        }

        private async void applicationBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!loading)
            {
                await Load(async () =>
                {
                    await viewModel.LoadEnviroments();
                    await viewModel.LoadVersions();
                });
            }
        }

        private async void environmentBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!loading)
            {
                await Load(viewModel.LoadVersions);
            }
        }

        private async void categoryBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!loading)
            {
                await Load(viewModel.LoadPriorities);
            }
        }

        /// <summary>
        /// The validation rules keep a rejected text from the view model; the view model still
        /// needs it, so that its own checks block Send.
        /// </summary>
        private void titleBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.Title = ((TextBox)sender).Text;
        }

        private void descriptionBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.Description = ((TextBox)sender).Text;
        }

        private void btnAddFiles_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Multiselect = true };
            if (dialog.ShowDialog() == true)
            {
                foreach (var fileName in dialog.FileNames)
                {
                    viewModel.AdditionalFiles.Add(new FileInfo(fileName));
                }
            }
        }

        private async void btnReset_Click(object sender, RoutedEventArgs e)
        {
            await Load(() =>
            {
                viewModel.ResetDefaults();
                App.CallAddViewModel = null;
                return SetDefaults();
            });
        }

        private void btnAddAnother_Click(object sender, RoutedEventArgs e)
        {
            AddAnotherClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            CalloutPopupService.CloseAll();
            SendClicked?.Invoke(this, viewModel.CallApplicationAddViewModel);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseButtonClicked?.Invoke(this, EventArgs.Empty);
            CalloutPopupService.CloseAll();
        }
    }
}
