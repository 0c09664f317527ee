using DrataFen.Windows;
using DrataFen.Zalsavex.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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
                    id = await App.HttpHelper.CreateCallAsync(App.CallAddViewModel, Attachments(form.ImagesWithFilenames, form.AdditionalFiles));
                    // A sent report starts the next form afresh.
                    App.CallAddViewModel = null;
                    ZalsavexGlobals.CreateNewMeldingViewModel = null;
                }
                else if (window.State == RegionRecordState.AddToExistingZalsavexMelding)
                {
                    var form = ZalsavexGlobals.AddToExistingMeldingViewModel;
                    id = form.SelectedMelding.Id;
                    await App.HttpHelper.AddToCallAsync(id, form.SelectedStatus.Id, form.SelectedApplication.Id, form.Log, Attachments(form.ImagesWithFilenames, form.AdditionalFiles));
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

        /// <summary>
        /// The files to upload, each file's name with its bytes: a recording kept in memory from its
        /// stream, every other capture and extra file from disk.
        /// </summary>
        private static List<KeyValuePair<string, byte[]>> Attachments(IEnumerable<ImageWithFileName> captures, IEnumerable<FileInfo> additionalFiles)
        {
            var attachments = new List<KeyValuePair<string, byte[]>>();
            foreach (var capture in captures)
            {
                // ToArray still works on a MemoryStream that has been disposed.
                var bytes = capture.Mp4Stream?.ToArray() ?? File.ReadAllBytes(capture.ActualSavedPath);
                attachments.Add(new KeyValuePair<string, byte[]>(Path.GetFileName(capture.ActualSavedPath), bytes));
            }
            foreach (var file in additionalFiles)
            {
                attachments.Add(new KeyValuePair<string, byte[]>(file.Name, File.ReadAllBytes(file.FullName)));
            }
            return attachments;
        }
    }
}
