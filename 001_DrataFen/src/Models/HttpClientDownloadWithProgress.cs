/*
 * Streams a URL's body into a file block by block, computing progress as it goes. Callers
 * subscribe to the two events, then await StartDownload; errors propagate to that await.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace DrataFen.Models
{
    /// <summary>
    /// Downloads one file to a path, reporting progress after every block written. FileDownloaded
    /// is raised once the file is complete and closed.
    /// </summary>
    public class HttpClientDownloadWithProgress
    {
        private readonly string downloadUrl;
        private readonly string destinationFilePath;

        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

        public event ProgressChangedHandler ProgressChanged;
        public event EventHandler FileDownloaded;

        public HttpClientDownloadWithProgress(string downloadUrl, string destinationFilePath)
        {
            this.downloadUrl = downloadUrl;
            this.destinationFilePath = destinationFilePath;
        }

        public async Task StartDownload()
        {
            using (var httpClient = new HttpClient { Timeout = TimeSpan.FromHours(1) })
            using (var response = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead))
            {
                // A failing status throws here, before the destination file is opened, so no file
                // is created or overwritten.
                response.EnsureSuccessStatusCode();
                // Null when the server sends no length; progressPercentage is then null on every
                // report.
                var totalFileSize = response.Content.Headers.ContentLength;
                using (var contentStream = await response.Content.ReadAsStreamAsync())
                using (var fileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                {
                    var buffer = new byte[8192];
                    long totalBytesDownloaded = 0;
                    int bytesRead;
                    while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        totalBytesDownloaded += bytesRead;
                        // Rounded to two decimals: 4096 of 8192 bytes gives 50, and 1000 of 3000
                        // gives 33.33.
                        double? progressPercentage = totalFileSize.HasValue ? Math.Round((double)totalBytesDownloaded / totalFileSize.Value * 100, 2) : (double?)null;
                        ProgressChanged?.Invoke(totalFileSize, totalBytesDownloaded, progressPercentage);
                    }
                }
            }
            // Reached only after both streams are disposed and without an exception, so a failed
            // download never raises FileDownloaded.
            FileDownloaded?.Invoke(this, EventArgs.Empty);
        }
    }
}
