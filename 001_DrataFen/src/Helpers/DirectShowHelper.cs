using DrataFen.FFmpeg;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace DrataFen.Helpers
{
    /// <summary>
    /// DirectShow capture devices as ffmpeg itself lists them, so every name can be passed to
    /// ffmpeg's dshow input unchanged.
    /// </summary>
    public static class DirectShowHelper
    {
        /// <summary>
        /// Runs "ffmpeg -list_devices true -f dshow -i dummy" and reads the audio device names from
        /// its error output. Older ffmpeg builds list them under a "DirectShow audio devices"
        /// header, newer ones mark each name with its kind, e.g. "(audio)"; alternative names are
        /// skipped.
        /// </summary>
        public static List<string> GetAudioDevices()
        {
            var startInfo = new ProcessStartInfo(FFMpegManager.GetFFmpegOptions().CLIPath, "-hide_banner -list_devices true -f dshow -i dummy")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true,
                StandardErrorEncoding = Encoding.UTF8
            };
            string output;
            using (var process = Process.Start(startInfo))
            {
                output = process.StandardError.ReadToEnd();
                process.WaitForExit();
            }

            var devices = new List<string>();
            var audioSection = false;
            foreach (var line in output.Split('\n').Select(x => x.TrimEnd()))
            {
                if (line.Contains("DirectShow audio devices"))
                {
                    audioSection = true;
                }
                else if (line.Contains("DirectShow video devices"))
                {
                    audioSection = false;
                }
                var start = line.IndexOf('"');
                var end = line.LastIndexOf('"');
                if (start < 0 || end <= start || line.Contains("Alternative name"))
                {
                    continue;
                }
                var kind = line.Substring(end + 1);
                if (kind.Contains("audio") || (audioSection && kind.Trim().Length == 0))
                {
                    devices.Add(line.Substring(start + 1, end - start - 1));
                }
            }
            return devices;
        }

        /// <summary>
        /// Recording what the speakers play needs the "virtual-audio-capturer" DirectShow filter
        /// registered; it then shows up as an audio device.
        /// </summary>
        public static bool CheckIfCanRecordAudio()
        {
            return GetAudioDevices().Any(x => x.Contains("virtual-audio-capturer"));
        }
    }
}
