using DrataFen.Windows;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace DrataFen.Zalsavex.Classes
{
    /// <summary>
    /// Sends the report a RegionRecordWindow was closed for. The window only records the choice
    /// (State, App.CallAddViewModel); the form, its captures and extra files are in the view model
    /// that ZalsavexGlobals keeps.
    /// </summary>
    public static class ZalsavexSender
    {
        public static async Task Handle(RegionRecordWindow window)
        {
            int id;
            try
            {
                if (window.State == RegionRecordState.CreateNewZalsavexMelding)
                {
                    var form = ZalsavexGlobals.CreateNewMeldingViewModel;
                    id = await App.HttpHelper.CreateCallAsync(App.CallAddViewModel, form.ImagesWithFilenames, form.AdditionalFiles);
                    // A sent report starts the next form afresh.
                    App.CallAddViewModel = null;
                    ZalsavexGlobals.CreateNewMeldingViewModel = null;
                }
                else if (window.State == RegionRecordState.AddToExistingZalsavexMelding)
                {
                    var form = ZalsavexGlobals.AddToExistingMeldingViewModel;
                    id = form.SelectedMelding.Id;
                    await App.HttpHelper.AddToCallAsync(id, form.SelectedStatus.Id, form.SelectedApplication.Id, form.Log, form.ImagesWithFilenames, form.AdditionalFiles);
                    ZalsavexGlobals.AddToExistingMeldingViewModel = null;
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is System.IO.IOException)
            {
                // The form is kept, so the next report popup still holds it.
                MessageBox.Show($"Could not send to ZALSAVEX meldingen: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var link = ZalsavexGlobals.CreateLink(id);
            if (MessageBox.Show($"Melding {id} has been sent:\n{link}\n\nOpen it in the browser?", "ZALSAVEX meldingen", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                Process.Start(link);
            }
        }
    }
}
