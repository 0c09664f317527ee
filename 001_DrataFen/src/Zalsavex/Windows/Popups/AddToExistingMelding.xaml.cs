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

namespace DrataFen.Zalsavex.Windows.Popups
{
    /// <summary>
    /// Form that adds the captures and a log text to an existing report, shown in a callout over the
    /// recording. The form lives on in ZalsavexGlobals.AddToExistingMeldingViewModel, so "add another
    /// capture" and reopening continue it.
    /// </summary>
    public partial class AddToExistingMelding : UserControl
    {
        /// <summary>
        /// The window closes and ZalsavexSender sends the form.
        /// </summary>
        public event EventHandler SendClicked;
        public event EventHandler AddAnotherClicked;
        public event EventHandler CloseButtonClicked;

        private readonly AddToExistingMeldingViewModel viewModel;

        public AddToExistingMelding(System.Drawing.Bitmap bitmap, bool asGif, string actualSavedPath)
        {
            InitializeComponent();
            var previous = ZalsavexGlobals.AddToExistingMeldingViewModel;
            if (previous is null)
            {
                viewModel = new AddToExistingMeldingViewModel(bitmap, asGif, actualSavedPath);
            }
            else if (previous.ImagesWithFilenames.LastOrDefault()?.ActualSavedPath == actualSavedPath)
            {
                // The same capture again (the popup was closed and reopened): nothing is added.
                viewModel = previous;
            }
            else
            {
                viewModel = new AddToExistingMeldingViewModel(previous, bitmap, asGif, actualSavedPath);
            }
            Start(previous is null || previous.Statuses is null);
        }

        public AddToExistingMelding(MemoryStream mp4, string fileName, string actualSavedPath)
        {
            InitializeComponent();
            var previous = ZalsavexGlobals.AddToExistingMeldingViewModel;
            if (previous is null)
            {
                viewModel = new AddToExistingMeldingViewModel(mp4, fileName, actualSavedPath);
            }
            else if (previous.ImagesWithFilenames.LastOrDefault()?.ActualSavedPath == actualSavedPath)
            {
                viewModel = previous;
            }
            else
            {
                viewModel = new AddToExistingMeldingViewModel(previous, mp4, fileName, actualSavedPath);
            }
            Start(previous is null || previous.Statuses is null);
        }

        /// <summary>
        /// A new form loads the reports and lists; a continued one already shares them, unless its
        /// first load failed and left them null, in which case it loads them again.
        /// </summary>
        private async void Start(bool newForm)
        {
            ZalsavexGlobals.AddToExistingMeldingViewModel = viewModel;
            DataContext = viewModel;
            if (newForm)
            {
                await Load();
            }
        }

        private async Task Load()
        {
            busyIndicator.IsBusy = true;
            try
            {
                await viewModel.RefreshObservableCollections();
                viewModel.TrySetDefaults();
                viewModel.CanEditApplication = true;
                viewModel.CanEditStatus = true;
            }
            catch (HttpRequestException ex)
            {
                MessageBox.Show($"Could not load from ZALSAVEX meldingen: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                busyIndicator.IsBusy = false;
            }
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
            viewModel.ResetDefaults();
            await Load();
        }

        private void btnAddAnother_Click(object sender, RoutedEventArgs e)
        {
            AddAnotherClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            CalloutPopupService.CloseAll();
            SendClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseButtonClicked?.Invoke(this, EventArgs.Empty);
            CalloutPopupService.CloseAll();
        }
    }
}
