using System;
using System.IO;

namespace DrataFen.FFmpeg
{
    public static class FFMpegManager
    {
        /// <summary>
        /// ffmpeg is shipped as ffmpeg.exe beside the program's own executable.
        /// </summary>
        public static FFmpegOptions GetFFmpegOptions()
        {
            return new FFmpegOptions
            {
                CLIPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe")
            };
        }
    }
}
