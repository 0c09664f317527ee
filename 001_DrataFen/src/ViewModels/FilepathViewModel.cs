/*
 * Holds the edited folder paths for images and recordings. TrySavePaths copies each one into
 * AppConfig only if that folder exists. A missing or null path leaves the old setting as it was.
 * The two checks are independent, so a valid path is saved even when the other is not.
 */
using DrataFen.Config;
using System.IO;
using System.Runtime.CompilerServices;

namespace DrataFen.ViewModels
{
    public class FilePathViewModel : DrataFen.Windows.Controls.ViewModelBase
    {
        public string ImagePath { get; set; }
        public string RecordingPath { get; set; }

        public void TrySavePaths()
        {
            if (Directory.Exists(ImagePath))
            {
                AppConfig.localSavePath = ImagePath;
            }
            if (Directory.Exists(RecordingPath))
            {
                AppConfig.localRecordingsSavePath = RecordingPath;
            }
        }

        public FilePathViewModel(string imagepath, string recordingpath)
        {
            ImagePath = imagepath;
            RecordingPath = recordingpath;
        }
    }
}
