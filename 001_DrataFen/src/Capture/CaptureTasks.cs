using DrataFen.Config;
using DrataFen.Enums;
using System;
using System.IO;

namespace DrataFen.Capture
{
    public static class CaptureTasks
    {
        /// <summary>
        /// Name for a new capture from the current time, for example "2024-03-05_14-07-09".
        /// </summary>
        public static string getCaptureNameStamp()
        {
            return DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        }

        /// <summary>
        /// The folder recordings are saved in: the one set in the settings, or the user's Videos
        /// folder when none is set. The folder is created when missing.
        /// </summary>
        public static string getLocalRecordingSavePath()
        {
            string path = AppConfig.localRecordingsSavePath;
            if (string.IsNullOrWhiteSpace(path))
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            }
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Full path for a new capture file in folder, or in the recordings folder when folder is
        /// empty. Animated captures, the only kind there is, are GIF files.
        /// </summary>
        public static string GetFilePath(ImageType imageType, string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                folder = getLocalRecordingSavePath();
            }
            return Path.Combine(folder, getCaptureNameStamp() + ".gif");
        }
    }
}
