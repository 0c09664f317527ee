using DrataFen.Config;
using DrataFen.Enums;
using DrataFen.Windows;
using DrataFen.Windows.Childwindows;
using Microsoft.Win32;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace DrataFen.Capture
{
    /// <summary>
    /// Carries out what the user chose on a finished recording after the record window has
    /// closed: Save, SaveAs, Copied or Share.
    /// </summary>
    public static class CaptureResults
    {
        /// <summary>
        /// MAPI properties of an attachment: its content id (referenced as "cid:" from the mail
        /// body) and whether it is left out of the attachment list.
        /// </summary>
        private const string ContentIdProperty = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";
        private const string HiddenProperty = "http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";

        /// <summary>
        /// Builds the final file from the closed window's recording and acts on the state it
        /// closed with; other states are left to their own handlers.
        /// </summary>
        public static async Task Handle(RegionRecordWindow window)
        {
            RegionRecordState state = window.State;
            if (state != RegionRecordState.Save && state != RegionRecordState.SaveAs
                && state != RegionRecordState.Copied && state != RegionRecordState.Share)
            {
                return;
            }

            bool gif = AppConfig.output_type == OutputType.Gif;
            string fileName = Path.GetFileName(CaptureTasks.GetFilePath(ImageType.Animated, ""));

            // GetCapture cuts, joins and converts with ffmpeg, so it runs off the UI thread. It is
            // asked as for Zalsavex because that way hands back the finished file itself (for GIF
            // output the GIF's own path) instead of loading the GIF into the window's Image.
            Tuple<System.Drawing.Image, string> capture = null;
            await Task.Run(async () => capture = await window.GetCapture(fileName.Replace(".gif", ".mp4"), true));
            if (capture == null || !File.Exists(capture.Item2))
            {
                MessageBox.Show("The recording could not be processed.", "Error!");
                return;
            }

            // An MP4 already lies in the recordings folder; a GIF is made in the temp folder and
            // joins it under the new name, so every result is kept there.
            string file = capture.Item2;
            if (gif)
            {
                file = MoveTo(file, CaptureTasks.getLocalRecordingSavePath(), fileName);
            }

            switch (state)
            {
                case RegionRecordState.Save:
                    Save(file);
                    break;
                case RegionRecordState.SaveAs:
                    SaveAs(file);
                    break;
                case RegionRecordState.Copied:
                    Clipboard.SetFileDropList(new StringCollection { file });
                    break;
                case RegionRecordState.Share:
                    Share(file, gif);
                    break;
            }
        }

        /// <summary>
        /// The folder a save starts from: the last folder saved to when that is remembered,
        /// otherwise the recordings folder.
        /// </summary>
        private static string SaveFolder()
        {
            string last = AppConfig.last_saved_folder;
            if (AppConfig.save_last_saved_folder && !string.IsNullOrEmpty(last) && Directory.Exists(last))
            {
                return last;
            }
            return CaptureTasks.getLocalRecordingSavePath();
        }

        private static void Save(string file)
        {
            Saved(MoveTo(file, SaveFolder(), Path.GetFileName(file)));
        }

        private static void SaveAs(string file)
        {
            string extension = Path.GetExtension(file);
            SaveFileDialog dialog = new SaveFileDialog
            {
                InitialDirectory = SaveFolder(),
                FileName = Path.GetFileName(file),
                DefaultExt = extension,
                Filter = string.Format("{0} file (*{1})|*{1}", extension.TrimStart('.').ToUpperInvariant(), extension),
                OverwritePrompt = true
            };

            // Cancelled: the recording stays in the recordings folder.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            if (File.Exists(dialog.FileName) && !string.Equals(Path.GetFullPath(dialog.FileName), Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(dialog.FileName);
            }
            Saved(MoveTo(file, Path.GetDirectoryName(dialog.FileName), Path.GetFileName(dialog.FileName)));
        }

        private static void Saved(string file)
        {
            if (AppConfig.save_last_saved_folder)
            {
                AppConfig.last_saved_folder = Path.GetDirectoryName(file);
            }
            if (AppConfig.open_after_saving)
            {
                Process.Start(file);
            }
        }

        private static string MoveTo(string file, string folder, string name)
        {
            string target = Path.Combine(folder, name);
            if (!string.Equals(Path.GetFullPath(target), Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase))
            {
                File.Move(file, target);
            }
            return target;
        }

        /// <summary>
        /// Asks how the recording goes into the mail (attached, embedded in the text, or both),
        /// then opens a new Outlook mail with it.
        /// </summary>
        private static void Share(string file, bool gif)
        {
            bool attach = false;
            bool embed = false;
            EmailPopup popup = new EmailPopup();
            Window host = new Window
            {
                Title = "Share recording",
                Content = popup,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
            popup.OnlyAttachmentClicked += (s, e) => { attach = true; host.Close(); };
            popup.OnlyAsEmbeddedClicked += (s, e) => { embed = true; host.Close(); };
            popup.AsEmbeddedAndAttachmentClicked += (s, e) => { attach = true; embed = true; host.Close(); };
            host.ShowDialog();

            if (!attach && !embed)
            {
                return;
            }

            Type outlookType = Type.GetTypeFromProgID("Outlook.Application");
            if (outlookType == null)
            {
                MessageBox.Show("Outlook was not found, so no mail could be made. The recording is saved at: " + file, "Share recording");
                return;
            }

            string name = Path.GetFileName(file);
            try
            {
                MailTo(Activator.CreateInstance(outlookType), file, name, gif, attach, embed);
            }
            catch (COMException)
            {
                MessageBox.Show("Outlook could not make the mail. The recording is saved at: " + file, "Share recording");
            }
        }

        /// <summary>
        /// Opens a new mail in Outlook (late bound, so no Outlook assembly is needed) with the
        /// recording attached, embedded in the text, or both.
        /// </summary>
        private static void MailTo(dynamic outlook, string file, string name, bool gif, bool attach, bool embed)
        {
            dynamic mail = outlook.CreateItem(0); // olMailItem
            mail.Subject = name;

            if (embed)
            {
                // The embedded copy is a part the body points at by content id: a GIF shows as a
                // picture in the text (and is kept out of the attachment list); a video cannot play
                // in a mail, so the text links to it and the part stays visible.
                string cid = Guid.NewGuid().ToString("N");
                dynamic part = mail.Attachments.Add(file);
                part.PropertyAccessor.SetProperty(ContentIdProperty, cid);
                if (gif)
                {
                    part.PropertyAccessor.SetProperty(HiddenProperty, true);
                }
                mail.HTMLBody = gif
                    ? string.Format("<img src=\"cid:{0}\" alt=\"{1}\">", cid, WebUtility.HtmlEncode(name))
                    : string.Format("<a href=\"cid:{0}\">{1}</a>", cid, WebUtility.HtmlEncode(name));
            }

            // A visible embedded video is already in the attachment list.
            if (attach && !(embed && !gif))
            {
                mail.Attachments.Add(file);
            }

            mail.Display(false);
        }
    }
}
