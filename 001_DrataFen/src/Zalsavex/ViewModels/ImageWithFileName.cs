/*
 * Bindable item for one captured file: either a bitmap image or an MP4 memory stream, plus its
 * display file name, FileType and saved path. Each setter raises PropertyChanged with the
 * property's name on every assignment, so bound views refresh even when the value is unchanged.
 */
using Telerik.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;

namespace DrataFen.Zalsavex.ViewModels
{
    public class ImageWithFileName : ViewModelBase
    {
        private BitmapImage image;
        public BitmapImage Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
                // These names are passed as strings, so they must match the property names exactly
                // for bindings to refresh.
                OnPropertyChanged("Image");
            }
        }

        private string filename;
        public string Filename
        {
            get
            {
                return filename;
            }
            set
            {
                filename = value;
                OnPropertyChanged("Filename");
            }

        }

        /// <summary>
        /// Set only by the MP4 constructor. The image constructor leaves this null, and the MP4
        /// constructor leaves Image null.
        /// </summary>
        private MemoryStream mp4Stream;
        public MemoryStream Mp4Stream
        {
            get
            {
                return mp4Stream;
            }
            set
            {
                mp4Stream = value;
                OnPropertyChanged("Mp4Stream");
            }
        }

        private FileType fileType;
        public FileType FileType
        {
            get
            {
                return fileType;
            }
            set
            {
                fileType = value;
                OnPropertyChanged("FileType");
            }
        }

        private string actualSavedPath;
        public string ActualSavedPath
        {
            get
            {
                return actualSavedPath;
            }
            set
            {
                actualSavedPath = value;
                OnPropertyChanged("ActualSavedPath");
            }
        }

        /// <summary>
        /// The caller supplies the FileType, so it is not checked against the image.
        /// </summary>
        public ImageWithFileName(BitmapImage image, string filename, FileType fileType, string actualSavedPath)
        {
            Image = image;
            Filename = filename;
            FileType = fileType;
            ActualSavedPath = actualSavedPath;
        }

        /// <summary>
        /// FileType is fixed to Mp4. The stream reference is stored as passed, so this object and
        /// the caller share the stream's position and lifetime.
        /// </summary>
        public ImageWithFileName(MemoryStream mp4, string filename,  string actualSavedPath)
        {
            Mp4Stream = mp4;
            Filename = filename;
            FileType = FileType.Mp4;
            ActualSavedPath = actualSavedPath;
        }
    }
}
