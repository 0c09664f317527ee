/*
 * Compares a remote version text file against AppConfig.last_version, then downloads and launches
 * the installer for a newer version. The two check methods differ only in the address they read.
 * Each returns an UpdateState with the parsed remote version, and any failure becomes
 * NoInternetAvailable with a null version. ApplyUpdate probes the MSI link, picks either the MSI
 * or the zip fallback, and downloads it to a new temp file while reporting progress to the dialog.
 * On completion it unzips if needed, then RunSilentMsi starts msiexec and ends the current
 * process. App.TempMsiPath carries the file path through each of these steps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DrataFen.Config;
using DrataFen.Enums;
using DrataFen.Extensions;
using DrataFen.Models;
using MahApps.Metro.Controls.Dialogs;

namespace DrataFen.Updater
{
    public static class PackageUpdater
    {

        /// <summary>
        /// Any exception, including a response body that Version cannot parse, is reported as
        /// NoInternetAvailable instead of being thrown.
        /// </summary>
        public static async Task<(UpdateState, Version)> CheckForUpdateZalsavex()
        {
            try
            {
                using WebClient client = new WebClient();
                using Stream stream = client.OpenRead("https://help.ticketdesk.example/media/9828/version.txt");
                using StreamReader reader = new StreamReader(stream);
                Version newVersion = new Version(await reader.ReadToEndAsync());

                Version packageVersion = AppConfig.last_version;
                Version currentVersion = new Version($"{packageVersion.Major}.{packageVersion.Minor}.{packageVersion.Build}.{packageVersion.Revision}");

                if (newVersion.CompareTo(currentVersion) > 0)
                {
                    return (UpdateState.UpdateAvailable, newVersion);
                }
                return (UpdateState.NoUpdateAvailable, newVersion);
            }
            catch (Exception)
            {
                return (UpdateState.NoInternetAvailable, null);
            }
        }

        /// <summary>
        /// Same steps as CheckForUpdateZalsavex, read from a different version file.
        /// </summary>
        public static async Task<(UpdateState, Version)> CheckForUpdate()
        {
            try
            {
                using WebClient client = new WebClient();
                using Stream stream = client.OpenRead("https://capturetool.product.example/media/uw1bjs3y/version.txt");
                using StreamReader reader = new StreamReader(stream);
                Version newVersion = new Version(await reader.ReadToEndAsync());

                Version packageVersion = AppConfig.last_version;
                Version currentVersion = new Version($"{packageVersion.Major}.{packageVersion.Minor}.{packageVersion.Build}.{packageVersion.Revision}");

                if (newVersion.CompareTo(currentVersion) > 0)
                {
                    return (UpdateState.UpdateAvailable, newVersion);
                }
                return (UpdateState.NoUpdateAvailable, newVersion);
            }
            catch (Exception)
            {
                return (UpdateState.NoInternetAvailable, null);
            }
        }

        /// <summary>
        /// Does nothing when no progress dialog is passed. Because the method is async void,
        /// callers cannot await it.
        /// </summary>
        public static async void ApplyUpdate(Version version, ProgressDialogController progressDialogController = null)
        {
            var unzip = false;
            var downloadLink = new Uri("https://help.ticketdesk.example/media/9823/dratafenturetoolvnabmeldingensysteem.msi");
            var fallBackDownloadLink = new Uri("https://help.ticketdesk.example/media/9823/dratafenturetoolvnabmeldingensysteem.zip");
            Uri finalLink;
            if (progressDialogController != null)
            {
                // The MSI link is requested here only to read its status and size. The real
                // download happens later through HttpClientDownloadWithProgress.
                var request = WebRequest.Create(downloadLink.AbsoluteUri);
                HttpWebResponse msiResponse;
                try
                {
                    msiResponse = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    // An error status (404 and the like) comes with its response, whose status
                    // sends the download to the zip link below.
                    msiResponse = (HttpWebResponse)ex.Response;
                }
                // The status is judged by its description text "OK", not by the numeric code.
                if (msiResponse.StatusDescription == "OK")
                {
                    var fileSize = msiResponse.Headers.Get("Content-Length");
                    // Converts Content-Length bytes to megabytes, rounded to two places. For
                    // example, 15,728,640 bytes is 15 MB, which picks the MSI. A missing header
                    // converts from null to 0, which picks the zip.
                    var fileSizeInMb = Math.Round((Convert.ToDouble(fileSize) / 1024 / 1024), 2);
                    if (fileSizeInMb > 10)
                    {
                        finalLink = downloadLink;
                        // Each run uses a new GUID file name in the temp folder.
                        var myUniqueFileName = $@"{Guid.NewGuid()}.msi";
                        App.TempMsiPath = Path.Combine(Path.GetTempPath(), myUniqueFileName);
                    }
                    else
                    {
                        finalLink = fallBackDownloadLink;
                        var myUniqueFileName = $@"{Guid.NewGuid()}.zip";
                        App.TempMsiPath = Path.Combine(Path.GetTempPath(), myUniqueFileName);
                        unzip = true;
                    }
                }
                else
                {
                    finalLink = fallBackDownloadLink;
                    var myUniqueFileName = $@"{Guid.NewGuid()}.zip";
                    App.TempMsiPath = Path.Combine(Path.GetTempPath(), myUniqueFileName);
                    unzip = true;
                }
                // The probe response is closed before the download starts.
                msiResponse.Close();

                if (File.Exists(App.TempMsiPath))
                {
                    File.Delete(App.TempMsiPath);
                }
                var client = new HttpClientDownloadWithProgress(finalLink.AbsoluteUri, App.TempMsiPath);
                // Every report sets the dialog maximum and progress in megabytes. The total is
                // read from the nullable size's Value.
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                {
                    progressDialogController.Maximum = totalFileSize.Value.ToMb();
                    progressDialogController.SetProgress(totalBytesDownloaded.ToMb());
                    progressDialogController.SetMessage($"Downloading and applying update. The application will automatically restart after the installation is complete. {Environment.NewLine}{totalBytesDownloaded.ToMb()} mb of {totalFileSize.Value.ToMb()} mb downloaded.");
                };
                client.FileDownloaded += (s, e) =>
                {
                    // Continues only if the file exists. UnzipFile rewrites App.TempMsiPath before
                    // RunSilentMsi reads it, so this order is required.
                    if (File.Exists(App.TempMsiPath))
                    {
                        progressDialogController.SetMessage("File download completed. Starting installation..");
                        if (unzip)
                        {
                            // The argument names both the folder inside the archive and the MSI
                            // file name inside that folder.
                            UnzipFile("dratafenturetoolvnabmeldingensysteem");
                        }
                        RunSilentMsi();
                    }
                };
                await client.StartDownload();
            }
        }

        private static void UnzipFile(string folderName)
        {
            string zipPath = App.TempMsiPath;
            string extractPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            ZipFile.ExtractToDirectory(zipPath, extractPath, Encoding.UTF8);
            while (!Directory.Exists(extractPath))
            {

            }
            App.TempMsiPath = Path.Combine(extractPath, folderName, $"{folderName}.msi");
        }

        /// <summary>
        /// Starts msiexec to install App.TempMsiPath with /passive, which shows progress only and
        /// asks no questions. It then tears down the UI and kills its own process.
        /// </summary>
        public static bool RunSilentMsi()
        {
            var process = new Process();

            var startInfo = new ProcessStartInfo();
            // Quotes the path so that spaces in the temp folder path stay part of one argument.
            startInfo.Arguments = "/i \"" + App.TempMsiPath + "\" /passive";
            startInfo.FileName = "msiexec";
            process.StartInfo = startInfo;
            process.Start();
            // The teardown touches WPF objects, so it runs on the UI dispatcher. Invoke waits for
            // it to finish before Kill is reached.
            App.MainScreen.Dispatcher.Invoke(() =>
            {
                // When the main screen is visible, its mutex is also disposed and shouldClose is
                // set. Both branches unhook DisplaySettingsChanged, dispose the tray icon parts
                // and collapse MainPage.
                if (App.MainScreen.Visibility == System.Windows.Visibility.Visible)
                {
                    Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(App.SystemEvents_DisplaySettingsChanged);
                    App.MainScreen.mutex.Dispose();
                    App.MainScreen.shouldClose = true;
                    App.MainPage.icon?.Dispose();
                    App.MainPage.icon.BalloonIcon?.Dispose();
                    App.MainPage.icon.TrayIcon?.Dispose();
                    App.MainPage.Visibility = System.Windows.Visibility.Collapsed;

                }
                else
                {
                    Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(App.SystemEvents_DisplaySettingsChanged);
                    App.MainPage.icon?.Dispose();
                    App.MainPage.icon.BalloonIcon?.Dispose();
                    App.MainPage.icon.TrayIcon?.Dispose();
                    App.MainPage.Visibility = System.Windows.Visibility.Collapsed;
                }
            });
            // Kill ends the process at once, without normal shutdown, so all cleanup has to happen
            // above this line.
            Process.GetCurrentProcess().Kill();
            return true;
        }
    }
}
