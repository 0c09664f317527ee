/*
 * Holds the state for adding captured images, GIFs or MP4 clips to an existing Call picked from
 * Meldingen, together with an application and a status. One pair of constructors starts a fresh
 * instance with a single capture. The other pair copies the lists, selections and log from a
 * previous instance, takes over its attachment and file collections by reference, and appends the
 * new capture. The selected application, status and melding, plus HasImageTextError, feed
 * SetCanSend, which drives CanSend, SendOpacity and the related notifications.
 * RefreshObservableCollections loads the lists from App.HttpHelper, and ResetDefaults trims the
 * attachments and clears the selections and lists.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DrataFen.Config;
using DrataFen.Extensions;
using DrataFen.Helpers;
using Telerik.Windows.Controls;
using Zalsavex.CallApplication.Model;

namespace DrataFen.Zalsavex.ViewModels
{
    public class AddToExistingMeldingViewModel : ViewModelBase
    {
        /// <summary>
        /// The attachment list is initialised here so the fresh-capture constructors can Add at
        /// once. The copy constructors replace it with the previous instance's collection, so both
        /// instances then share one list.
        /// </summary>
        private ObservableCollection<ImageWithFileName> imagesWithFilenames = new ObservableCollection<ImageWithFileName>();

        /// <summary>
        /// The copy constructors also take this collection over by reference, so files added
        /// through either instance show up in both.
        /// </summary>
        public ObservableCollection<FileInfo> AdditionalFiles { get; set; } = new ObservableCollection<FileInfo>();

        private ZALSAVEXApplication selectedApplication;
        private Status selectedStatus;
        private Call selectedMelding;
        private ObservableCollection<Status> statuses;
        private ObservableCollection<ZALSAVEXApplication> applications;
        private ObservableCollection<Call> meldingen;
        private bool hasImageTextError;
        private bool canSend;
        private bool canEditStatus;
        private bool canEditApplication;
        private string log;

        public ObservableCollection<ZALSAVEXApplication> Applications
        {
            get { return applications; }
            set
            {
                if (applications == value)
                    return;
                applications = value;
                OnPropertyChanged(nameof(Applications));
            }
        }

        public ObservableCollection<Status> Statuses
        {
            get { return statuses; }
            set
            {
                if (statuses == value)
                    return;
                statuses = value;
                OnPropertyChanged(nameof(Statuses));
            }
        }

        public ObservableCollection<Call> Meldingen
        {
            get { return meldingen; }
            set
            {
                if (meldingen == value)
                    return;
                meldingen = value;
                OnPropertyChanged(nameof(Meldingen));
            }
        }

        /// <summary>
        /// The setter has no equality check, so every assignment raises all six notifications.
        /// LogCounterText is among them because it is derived from the length of log.
        /// </summary>
        public string Log
        {
            get { return log; }
            set
            {
                log = value;
                OnPropertyChanged(nameof(Log));
                OnPropertyChanged(nameof(CanSend));
                OnPropertyChanged(nameof(SendBackground));
                OnPropertyChanged(nameof(SendOpacity));
                OnPropertyChanged(nameof(CanReset));
                OnPropertyChanged(nameof(LogCounterText));
            }
        }

        /// <summary>
        /// SetCanSend runs before the notifications, so CanSend, SendOpacity and CanReset are
        /// already recomputed when the view re-reads them.
        /// </summary>
        public ZALSAVEXApplication SelectedApplication
        {
            get
            {
                return selectedApplication;
            }

            set
            {
                if (selectedApplication == value)
                    return;
                selectedApplication = value;
                SetCanSend();
                OnPropertyChanged(nameof(SelectedApplication));
                OnPropertyChanged(nameof(CanSend));
                OnPropertyChanged(nameof(SendBackground));
                OnPropertyChanged(nameof(SendOpacity));
                OnPropertyChanged(nameof(CanReset));
            }
        }

        public Status SelectedStatus
        {
            get
            {
                return selectedStatus;
            }

            set
            {
                if (selectedStatus == value)
                    return;
                selectedStatus = value;
                SetCanSend();
                OnPropertyChanged(nameof(SelectedStatus));
                OnPropertyChanged(nameof(CanSend));
                OnPropertyChanged(nameof(SendBackground));
                OnPropertyChanged(nameof(SendOpacity));
                OnPropertyChanged(nameof(CanReset));
            }
        }

        public Call SelectedMelding
        {
            get
            {
                return selectedMelding;
            }

            set
            {
                if (selectedMelding == value)
                    return;
                selectedMelding = value;
                SetCanSend();
                OnPropertyChanged(nameof(SelectedMelding));
                OnPropertyChanged(nameof(CanSend));
                OnPropertyChanged(nameof(SendBackground));
                OnPropertyChanged(nameof(SendOpacity));
                OnPropertyChanged(nameof(CanReset));
            }
        }

        /// <summary>
        /// Unlike the other collection properties, this setter raises no PropertyChanged. Replacing
        /// the collection after the view has bound to it is therefore not signalled.
        /// </summary>
        public ObservableCollection<ImageWithFileName> ImagesWithFilenames
        {
            get { return imagesWithFilenames; }
            set { imagesWithFilenames = value; }
        }

        /// <summary>
        /// A null log gives "0 character(s)", and a log of "abc" gives "3 character(s)".
        /// </summary>
        public string LogCounterText
        {
            get
            {
                if (LogCounter == null)
                    return "0 character(s)";

                return string.Format("{0} character(s)", LogCounter);
            }
        }

        /// <summary>
        /// This is null while log is null rather than 0, which is why LogCounterText checks it
        /// separately.
        /// </summary>
        public int? LogCounter => log?.Length;

        public bool CanEditStatus
        {
            get { return canEditStatus; }
            set
            {
                canEditStatus = value;
                OnPropertyChanged(nameof(CanEditStatus));
            }
        }

        public bool CanEditApplication
        {
            get { return canEditApplication; }
            set
            {
                canEditApplication = value;
                OnPropertyChanged(nameof(CanEditApplication));
            }
        }

        public bool HasImageTextError
        {
            get
            {
                return hasImageTextError;
            }

            // Assigning this reruns SetCanSend, so an error blocks sending at once.
            set
            {
                hasImageTextError = value;
                SetCanSend();
                OnPropertyChanged(nameof(HasImageTextError));
                OnPropertyChanged(nameof(CanSend));
                OnPropertyChanged(nameof(SendOpacity));
            }
        }

        /// <summary>
        /// Normally only SetCanSend assigns this. The setter refreshes the two send-button
        /// properties that derive from it.
        /// </summary>
        public bool CanSend
        {
            get
            {
                return canSend;
            }

            set
            {
                canSend = value;
                OnPropertyChanged(nameof(CanSend));
                OnPropertyChanged(nameof(SendBackground));
                OnPropertyChanged(nameof(SendOpacity));
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first true one. For example, with one capture,
        /// the default application (AppConfig.default_zalsavex_application), no status and no
        /// App.CallAddViewModel, the result is false. SelectedMelding and Log play no part in the
        /// result.
        /// </summary>
        public bool CanReset
        {
            get
            {
                if (App.CallAddViewModel != null)
                    return true;

                if (ImagesWithFilenames.Count > 1)
                    return true;

                if (SelectedApplication != null && SelectedApplication.Name != AppConfig.default_zalsavex_application)
                    return true;

                if (SelectedStatus != null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Both branches return the same "SolviviaBlue" resource, so the enabled and disabled looks
        /// differ only through SendOpacity.
        /// </summary>
        public System.Windows.Media.Brush SendBackground
        {
            get
            {
                if (CanSend)
                    return (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["SolviviaBlue"];
                else
                    return (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["SolviviaBlue"];
            }
        }

        /// <summary>
        /// The button is fully opaque when sending is allowed and half transparent otherwise.
        /// </summary>
        public double SendOpacity
        {
            get
            {
                if (CanSend)
                    return 1;
                else
                    return 0.5;
            }
        }

        ~AddToExistingMeldingViewModel()
        {
        }

        /// <summary>
        /// The file name is taken from Bitmap.Tag, so Tag must hold a string path; a Tag of another
        /// type makes the cast throw. asGif chooses FileType.Gif over FileType.Image. No selections
        /// are set here, so CanSend stays false until an application, a status and a melding are
        /// chosen.
        /// </summary>
        public AddToExistingMeldingViewModel(System.Drawing.Bitmap newAddedImage, bool asGif, string actualSavedPath)
        {
            if (asGif)
                ImagesWithFilenames.Add(new ImageWithFileName(BitmapToImageSource(newAddedImage), Path.GetFileNameWithoutExtension((string)newAddedImage.Tag), FileType.Gif, actualSavedPath));
            else
                ImagesWithFilenames.Add(new ImageWithFileName(BitmapToImageSource(newAddedImage), Path.GetFileNameWithoutExtension((string)newAddedImage.Tag), FileType.Image, actualSavedPath));
        }

        /// <summary>
        /// The lists are copied before the selections so they are in place when each selection
        /// setter calls SetCanSend. CanSend therefore reflects the copied choices.
        /// HasImageTextError is not copied and starts false. Because ImagesWithFilenames is the
        /// previous instance's own collection, the Add below also appears in that instance.
        /// </summary>
        public AddToExistingMeldingViewModel(AddToExistingMeldingViewModel addToExistingMeldingViewModel, System.Drawing.Bitmap newAddedImage, bool asGif, string actualSavedPath)
        {
            Applications = addToExistingMeldingViewModel.Applications;
            Statuses = addToExistingMeldingViewModel.Statuses;
            Meldingen = addToExistingMeldingViewModel.Meldingen;
            SelectedApplication = addToExistingMeldingViewModel.SelectedApplication;
            SelectedMelding = addToExistingMeldingViewModel.SelectedMelding;
            SelectedStatus = addToExistingMeldingViewModel.SelectedStatus;
            CanEditStatus = addToExistingMeldingViewModel.CanEditStatus;
            CanEditApplication = addToExistingMeldingViewModel.CanEditApplication;
            Log = addToExistingMeldingViewModel.log;
            ImagesWithFilenames = addToExistingMeldingViewModel.ImagesWithFilenames;
            if (asGif)
                ImagesWithFilenames.Add(new ImageWithFileName(BitmapToImageSource(newAddedImage), Path.GetFileNameWithoutExtension((string)newAddedImage.Tag), FileType.Gif, actualSavedPath));
            else
                ImagesWithFilenames.Add(new ImageWithFileName(BitmapToImageSource(newAddedImage), Path.GetFileNameWithoutExtension((string)newAddedImage.Tag), FileType.Image, actualSavedPath));
            AdditionalFiles = addToExistingMeldingViewModel.AdditionalFiles;
        }

        /// <summary>
        /// This follows the bitmap copy constructor, but the attachment is built from the MP4
        /// stream. The filepath is passed through unchanged instead of being stripped to a name
        /// without extension.
        /// </summary>
        public AddToExistingMeldingViewModel(AddToExistingMeldingViewModel addToExistingMeldingViewModel, MemoryStream mp4, string filepath, string actualSavedPath)
        {
            Applications = addToExistingMeldingViewModel.Applications;
            Statuses = addToExistingMeldingViewModel.Statuses;
            Meldingen = addToExistingMeldingViewModel.Meldingen;
            SelectedApplication = addToExistingMeldingViewModel.SelectedApplication;
            SelectedMelding = addToExistingMeldingViewModel.SelectedMelding;
            SelectedStatus = addToExistingMeldingViewModel.SelectedStatus;
            CanEditStatus = addToExistingMeldingViewModel.CanEditStatus;
            CanEditApplication = addToExistingMeldingViewModel.CanEditApplication;
            Log = addToExistingMeldingViewModel.log;
            ImagesWithFilenames = addToExistingMeldingViewModel.ImagesWithFilenames;
            ImagesWithFilenames.Add(new ImageWithFileName(mp4, filepath, actualSavedPath));
            AdditionalFiles = addToExistingMeldingViewModel.AdditionalFiles;
        }

        /// <summary>
        /// This starts a fresh instance holding only the MP4 clip. All selections start null, so
        /// sending stays disabled.
        /// </summary>
        public AddToExistingMeldingViewModel(MemoryStream mp4, string filepath, string actualSavedPath)
        {
            ImagesWithFilenames.Add(new ImageWithFileName(mp4, filepath, actualSavedPath));
        }

        /// <summary>
        /// Sending needs all three selections and no image-text error. For example, an application
        /// and a status chosen with no melding gives false, and choosing a melding then gives true,
        /// unless HasImageTextError is set.
        /// </summary>
        public void SetCanSend()
        {
            CanSend = !(SelectedApplication == null || SelectedStatus == null || SelectedMelding == null || HasImageTextError);
        }

        /// <summary>
        /// When the count is not 1, only the last attachment is kept; an empty collection makes
        /// Last() throw. Each selection setter below reruns SetCanSend, so CanSend ends false. The
        /// lists are cleared in place, so any instance sharing them through a copy constructor sees
        /// them empty too. The method always returns true.
        /// </summary>
        public bool ResetDefaults()
        {
            if (ImagesWithFilenames?.Count != 1)
            {
                var lastValue = ImagesWithFilenames.Last();
                ImagesWithFilenames?.Clear();
                ImagesWithFilenames?.Add(lastValue);
            }

            SelectedApplication = null;
            SelectedStatus = null;
            SelectedMelding = null;

            Meldingen?.Clear();
            Applications?.Clear();
            Statuses?.Clear();

            return true;
        }

        /// <summary>
        /// The three requests run one after another in this order, and an exception from any of
        /// them propagates before the later lists are replaced. Each list is a new collection
        /// assigned through its setter, which raises the change notification; the old collection is
        /// not cleared.
        /// </summary>
        public async Task<bool> RefreshObservableCollections()
        {
            var meldingen = await App.HttpHelper.GetCalls();
            Meldingen = meldingen.ToObservableCollection();

            var applications = await App.HttpHelper.GetZalsavexApplicationsAsync();
            Applications = applications.ToObservableCollection();

            var statuses = await App.HttpHelper.GetStatussesAsync();
            Statuses = statuses.ToObservableCollection();

            return true;
        }

        public bool TrySetDefaults()
        {
            return true;
        }

        /// <summary>
        /// The bitmap is written into memory as BMP and rewound so decoding starts at byte 0.
        /// OnLoad makes EndInit read the whole stream, so the pixels survive the using block
        /// disposing it. Freeze makes the image read-only, so it can be used from threads other
        /// than the one that created it.
        /// </summary>
        public BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            BitmapImage bitmapimage = new BitmapImage();
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Bmp);
                memory.Position = 0;
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();
            }
            bitmapimage.Freeze();
            return bitmapimage;
        }
    }
}
