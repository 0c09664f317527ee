using DrataFen.Config;
using DrataFen.Enums;
using DrataFen.FFmpeg;
using DrataFen.Windows.Popups;
using Microsoft.Graph;
using Solvivia.SiliconCore.TeamsIntegration;
using Solvivia.SiliconCore.TeamsIntegration.Models;
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;

namespace DrataFen.Windows
{
    /// <summary>
    /// Sends a finished recording to the Teams channel chosen in the record window: the file goes
    /// into the channel's files, then a card with a still of it is posted in the channel.
    /// </summary>
    public static class TeamsShare
    {
        /// <summary>
        /// Folder in the channel's files that receives the recordings; creating it (or finding it)
        /// also loads the channel's files folder, which the uploads need.
        /// </summary>
        private const string FolderName = "Recordings";

        public static async Task Handle(RegionRecordWindow window)
        {
            bool isGif = AppConfig.output_type == OutputType.Gif;
            var progressWindow = new ProgressWindow();
            progressWindow.busyIndicator.IsBusy = true;
            progressWindow.Show();
            string notice;
            try
            {
                // Asked as for Zalsavex, so that a GIF comes back as its own file (the other way
                // loads it into the window and reports the deleted intermediate MP4).
                var capture = await Task.Run(() => window.GetCapture(window.filename + (isGif ? ".gif" : ".mp4"), true));
                if (capture == null || !File.Exists(capture.Item2))
                {
                    notice = "The recording could not be made, nothing was sent to Teams.";
                }
                else
                {
                    DriveItem uploaded;
                    byte[] still;
                    int height, width;
                    if (isGif)
                    {
                        // A GIF is small enough for a simple upload; its first frame is the still.
                        using (var gifStream = File.OpenRead(capture.Item2))
                        {
                            uploaded = await App.TeamsClient.AddFile(window.selectedChannel, gifStream, TeamFileType.Gif, window.filename, FolderName);
                        }
                        using (var gif = System.Drawing.Image.FromFile(capture.Item2))
                        {
                            still = ToPng(gif);
                            height = gif.Height;
                            width = gif.Width;
                        }
                    }
                    else
                    {
                        uploaded = await App.TeamsClient.AddLargeFile(window.selectedChannel, capture.Item2, Path.GetFileName(capture.Item2), FolderName);
                        using (var frame = await Task.Run(() => FirstFrame(capture.Item2)))
                        {
                            still = ToPng(frame);
                            height = frame.Height;
                            width = frame.Width;
                        }
                    }

                    if (uploaded == null)
                    {
                        notice = "Uploading the recording to Teams failed.";
                    }
                    else
                    {
                        await App.TeamsClient.PostChatMessageWithImageAttachment(window.selectedTeam, window.selectedChannel, window.optionalMessage, uploaded, still, height, width, isGif ? "Open GIF" : "Open MP4");
                        notice = $"The recording was sent to {window.selectedTeam.DisplayName} > {window.selectedChannel.DisplayName}.";
                    }
                }
            }
            catch (NoInternetException)
            {
                App.TeamsClientApplication.Authenticated = false;
                App.TeamsUser = null;
                App.MainScreen.SetTeamsStatus();
                notice = "Could not reach Teams. Check your internet connection and sign in again.";
            }
            finally
            {
                progressWindow.Close();
            }

            GenericPopup popup = new GenericPopup();
            popup.tbNotice.Content = notice;
            popup.Show();
            popup.Activate();
        }

        private static byte[] ToPng(System.Drawing.Image image)
        {
            using (var pngStream = new MemoryStream())
            {
                image.Save(pngStream, ImageFormat.Png);
                return pngStream.ToArray();
            }
        }

        /// <summary>
        /// Takes the first frame of a video with ffmpeg.
        /// </summary>
        private static System.Drawing.Image FirstFrame(string videoPath)
        {
            string framePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            var startInfo = new ProcessStartInfo(FFMpegManager.GetFFmpegOptions().CLIPath, $"-y -i \"{videoPath}\" -frames:v 1 \"{framePath}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = System.Diagnostics.Process.Start(startInfo))
            {
                process.WaitForExit();
            }
            // The bitmap is copied so the temporary file can be deleted.
            System.Drawing.Image frame;
            using (var fromFile = System.Drawing.Image.FromFile(framePath))
            {
                frame = new System.Drawing.Bitmap(fromFile);
            }
            File.Delete(framePath);
            return frame;
        }
    }
}
