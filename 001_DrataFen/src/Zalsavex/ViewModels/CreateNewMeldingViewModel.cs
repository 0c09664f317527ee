/*
 * Backs a form that gathers the fields of a new call, the screenshots, GIFs and MP4 clips captured
 * for it, and extra files, and turns them into a CallAddViewModel request.
 * RefreshObservableCollections fills the lookup lists through App.HttpHelper, and TrySetDefaults
 * then picks configured defaults from them. LoadEnviroments, LoadVersions and LoadPriorities
 * refill the dependent lists after the application, environment or category changes. Each setter
 * of a required field reruns SetCanSend and raises notifications for CanSend, SendOpacity and
 * CanReset, so the send button follows the form. The copy constructors carry one form's state into
 * a new instance that shares its collections, and mark the source so its finalizer leaves the MP4
 * streams alone.
 */
using DrataFen.Config;
using DrataFen.Extensions;
using DrataFen.Zalsavex.Classes;
using DrataFen.Zalsavex.UserControls;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;
using ZALSAVEX.CallApplication.OutlookAddin.Models;
using Zalsavex.CallApplication.Model;
using Brush = System.Windows.Media.Brush;
using Category = Zalsavex.CallApplication.Model.Category;
using Environment = Zalsavex.CallApplication.Model.Environment;
using Size = System.Windows.Size;
using Version = Zalsavex.CallApplication.Model.Version;
using Rectangle = System.Drawing.Rectangle;

namespace DrataFen.Zalsavex.ViewModels
{
    /// <summary>
    /// Derives from the Telerik ViewModelBase, which supplies the OnPropertyChanged calls that
    /// every setter below uses to update the bound view.
    /// </summary>
    public class CreateNewMeldingViewModel : ViewModelBase
    {
        /// <summary>
        /// Current selections and text of the form. A null selection means nothing is chosen yet,
        /// and SetCanSend treats a null required selection as blocking the send.
        /// </summary>
        Category selectedCategory;
        ZALSAVEXApplication selectedApplication;
        Environment selectedEnviroment;
        string title;
        Subcategory selectedSubCategory;
        Status selectedStatus;
        UserLookupModel assignedTo;
        UserLookupModel reportedBy;
        Version detectedInVersion;
        Priority selectedPriority;
        Source selectedSource;
        string description;

        /// <summary>
        /// Lookup lists bound to the selectors. Most are replaced as whole instances when data is
        /// fetched, and ResetDefaults empties some of them in place.
        /// </summary>
        ObservableCollection<Source> sources;
        ObservableCollection<Priority> priorities;
        ObservableCollection<Version> versions;
        ObservableCollection<UserLookupModel> callApplicationUsers;
        ObservableCollection<Status> statuses;
        ObservableCollection<Subcategory> subCategories;
        ObservableCollection<Category> categories;
        ObservableCollection<Environment> enviroments;
        ObservableCollection<ZALSAVEXApplication> applications;

        /// <summary>
        /// Attachment list. Each non-copy constructor seeds it with one entry, and the copy
        /// constructors pass the same instance on, so every instance in a chain of copies sees the
        /// same entries.
        /// </summary>
        public ObservableCollection<ImageWithFileName> ImagesWithFilenames { get; set; } = new ObservableCollection<ImageWithFileName>();
        /// <summary>
        /// Extra files handed on by reference in the copy constructors. ResetDefaults leaves this
        /// list untouched.
        /// </summary>
        public ObservableCollection<FileInfo> AdditionalFiles { get; set; } = new ObservableCollection<FileInfo>();

        Brush sendBackground;

        /// <summary>
        /// Backing field of HasImageTextError. While it is true, SetCanSend always blocks sending.
        /// </summary>
        bool hasImageTextError;
        /// <summary>
        /// Set on a source instance by the copy constructors. The finalizer checks it.
        /// </summary>
        bool handedOn;
        /// <summary>
        /// Written only through the CanSend setter, which SetCanSend calls with its computed
        /// result.
        /// </summary>
        bool canSend;
        /// <summary>
        /// The three required flags start as false, so environment, version and subcategory stay
        /// optional until a caller sets them.
        /// </summary>
        bool isEnvironmentRequired = false;
        bool isVersionRequired = false;
        bool isSubCategoryRequired = false;
        int descriptionCounter = 0;
        int titleCounter = 0;
        string descriptionCounterText;
        string titleCounterText;
        public string TitleCounterText
        {
            // Computed from TitleCounter on each read. A title of "Crash" gives "5 character(s)",
            // and a null title gives "0 character(s)". The Title setter raises the change for this
            // text.
            get => TitleCounter.HasValue ? $"{TitleCounter} character(s)" : "0 character(s)";
        }
        public string DescriptionCounterText
        {
            get => DescriptionCounter.HasValue ? $"{DescriptionCounter} character(s)" : "0 character(s)";
        }
        public int? TitleCounter
        {
            // Null while Title is null. SetCanSend compares this length against the 500-character
            // limit.
            get => Title?.Length;
        }
        public int? DescriptionCounter
        {
            // Null while Description is null. SetCanSend compares this length against the
            // 4000-character limit.
            get => Description?.Length;
        }
        bool canEditReportedBy;
        /// <summary>
        /// The edit flags are plain values that the copy constructors carry over. Nothing else in
        /// this class reads them.
        /// </summary>
        public bool CanEditReportedBy
        {
            get { return canEditReportedBy; }
            set { canEditReportedBy = value; OnPropertyChanged("CanEditReportedBy"); }
        }
        bool canEditAssignedTo;
        public bool CanEditAssignedTo
        {
            get { return canEditAssignedTo; }
            set { canEditAssignedTo = value; OnPropertyChanged("CanEditAssignedTo"); }
        }

        bool canEditStatus;
        public bool CanEditStatus
        {
            get { return canEditStatus; }
            set { canEditStatus = value; OnPropertyChanged("CanEditStatus"); }
        }

        #region ShowIf properties
        /// <summary>
        /// None of these setters checks for an unchanged value. Assigning the same flag still
        /// recomputes CanSend, because a flag changes which empty fields block sending.
        /// </summary>
        public bool IsEnvironmentRequired
        {
            get { return isEnvironmentRequired; }
            set { isEnvironmentRequired = value; SetCanSend(); OnPropertyChanged(nameof(IsEnvironmentRequired)); OnPropertyChanged(nameof(CanSend)); OnPropertyChanged(nameof(SendBackground)); OnPropertyChanged(nameof(SendOpacity)); }
        }
        public bool IsVersionRequired
        {
            get { return isVersionRequired; }
            set { isVersionRequired = value; SetCanSend(); OnPropertyChanged(nameof(IsVersionRequired)); OnPropertyChanged(nameof(CanSend)); OnPropertyChanged(nameof(SendBackground)); OnPropertyChanged(nameof(SendOpacity)); }
        }
        public bool IsSubCategoryRequired
        {
            get { return isSubCategoryRequired; }
            set { isSubCategoryRequired = value; SetCanSend(); OnPropertyChanged(nameof(IsSubCategoryRequired)); OnPropertyChanged(nameof(CanSend)); OnPropertyChanged(nameof(SendBackground)); OnPropertyChanged(nameof(SendOpacity)); }
        }
        #endregion
        /// <summary>
        /// These lists raise a change only when a different instance is assigned. Edits to the
        /// contents of the same instance are reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ZALSAVEXApplication> Applications { get => applications; set { if (applications != value) { applications = value; OnPropertyChanged(nameof(Applications)); } } }
        public ObservableCollection<Environment> Enviroments { get => enviroments; set { if (enviroments != value) { enviroments = value; OnPropertyChanged(nameof(Enviroments)); } } }
        public ObservableCollection<Category> Categories { get => categories; set { if (categories != value) { categories = value; OnPropertyChanged(nameof(Categories)); } } }
        public ObservableCollection<Subcategory> SubCategories { get => subCategories; set { if (subCategories != value) { subCategories = value; OnPropertyChanged(nameof(SubCategories)); } } }
        public ObservableCollection<Status> Statuses { get => statuses; set { if (statuses != value) { statuses = value; OnPropertyChanged(nameof(Statuses)); } } }
        public ObservableCollection<UserLookupModel> CallApplicationUsers { get => callApplicationUsers; set { if (callApplicationUsers != value) { callApplicationUsers = value; OnPropertyChanged(nameof(CallApplicationUsers)); } } }
        public ObservableCollection<Version> Versions { get => versions; set { if (versions != value) { versions = value; OnPropertyChanged(nameof(Versions)); } } }
        public ObservableCollection<Priority> Priorities { get => priorities; set { if (priorities != value) { priorities = value; OnPropertyChanged(nameof(Priorities)); } } }
        public ObservableCollection<Source> Sources { get => sources; set { if (sources != value) { sources = value; OnPropertyChanged(nameof(Sources)); } } }
        bool visibleForMembers;
        /// <summary>
        /// This setter does not run SetCanSend, because member visibility is not one of the send
        /// conditions. It still raises the send-related notifications and CanReset.
        /// </summary>
        public bool VisibleForMembers
        {
            get => visibleForMembers;
            set
            {
                visibleForMembers = value;
                OnPropertyChanged("VisibleForMembers");
                OnPropertyChanged(nameof(CanSend));
                OnPropertyChanged(nameof(SendBackground));
                OnPropertyChanged(nameof(SendOpacity));
                OnPropertyChanged(nameof(CanReset));
            }
        }
        /// <summary>
        /// Assigning the same value again does nothing. SetCanSend runs before the notifications,
        /// so bindings that reread CanSend get the new result. Changing the application does not
        /// reload environments or versions here, so the caller must run LoadEnviroments and
        /// LoadVersions afterwards.
        /// </summary>
        public ZALSAVEXApplication SelectedApplication
        {
            get => selectedApplication;
            set
            {
                if (selectedApplication != value)
                {
                    selectedApplication = value;
                    SetCanSend();
                    OnPropertyChanged(nameof(SelectedApplication));
                    OnPropertyChanged(nameof(CanSend));
                    OnPropertyChanged(nameof(SendBackground));
                    OnPropertyChanged(nameof(SendOpacity));
                    OnPropertyChanged(nameof(CanReset));
                }
            }
        }
        public Environment SelectedEnviroment
        {
            get => selectedEnviroment;
            set
            {
                if (selectedEnviroment != value)
                {
                    selectedEnviroment = value;
                    SetCanSend();
                    OnPropertyChanged(nameof(SelectedEnviroment));
                    OnPropertyChanged(nameof(CanSend));
                    OnPropertyChanged(nameof(SendBackground));
                    OnPropertyChanged(nameof(SendOpacity));
                    OnPropertyChanged(nameof(CanReset));
                }
            }
        }
        /// <summary>
        /// Besides the shared notifications, this setter raises TitleCounterText, so the character
        /// count under the title box follows each edit.
        /// </summary>
        public string Title
        {
            get => title;
            set
            {
                if (title != value)
                {
                    title = value;
                    SetCanSend();
                    OnPropertyChanged(nameof(Title));
                    OnPropertyChanged(nameof(CanSend));
                    OnPropertyChanged(nameof(SendBackground));
                    OnPropertyChanged(nameof(SendOpacity));
                    OnPropertyChanged(nameof(CanReset));
                    OnPropertyChanged(nameof(TitleCounterText));
                }
            }
        }

        /// <summary>
        /// Changing the category does not refresh the priority list here. The caller must run
        /// LoadPriorities afterwards.
        /// </summary>
        public Category SelectedCategory
        {
            get => selectedCategory;
            set
            {
                if (selectedCategory != value)
                {
                    selectedCategory = value;
                    SetCanSend();
                    OnPropertyChanged(nameof(SelectedCategory));
                    OnPropertyChanged(nameof(CanSend));
                    OnPropertyChanged(nameof(SendBackground));
                    OnPropertyChanged(nameof(SendOpacity));
                    OnPropertyChanged(nameof(CanReset));
                }
            }
        }
        /// <summary>
        /// A null subcategory blocks sending only while IsSubCategoryRequired is true.
        /// </summary>
        public Subcategory SelectedSubCategory
        {
            get => selectedSubCategory;
            set
            {
                if (selectedSubCategory != value)
                {
                    selectedSubCategory = value;
                    SetCanSend();
                    OnPropertyChanged(nameof(SelectedSubCategory));
                    OnPropertyChanged(nameof(CanSend));
                    OnPropertyChanged(nameof(SendBackground));
                    OnPropertyChanged(nameof(SendOpacity));
                    OnPropertyChanged(nameof(CanReset));
                }
            }
        }
        /// <summary>
        /// Required by SetCanSend. TrySetDefaults fills it from the status list when a matching
        /// title exists.
        /// </summary>
        public Status SelectedStatus
        {
            get => selectedStatus;
            set
            {
                if (selectedStatus != value)
                {
                    selectedStatus = value;
                    SetCanSend();
                    OnPropertyChanged(nameof(SelectedStatus));
                    OnPropertyChanged(nameof(CanSend));
                    OnPropertyChanged(nameof(SendBackground));
                    OnPropertyChanged(nameof(SendOpacity));
                    OnPropertyChanged(nameof(CanReset));
                }
            }
        }
        /// <summary>
        /// Optional in SetCanSend and mapped to a null user id in the request when empty. Any
        /// non-null value makes CanReset true.
        /// </summary>
        public UserLookupModel AssignedTo
        {
            get => assignedTo;
            set
            {
                if (assignedTo != value)
                {
                    assignedTo = value;
                    SetCanSend();
                    OnPropertyChanged(nameof(AssignedTo));
                    OnPropertyChanged(nameof(CanSend));
                    OnPropertyChanged(nameof(SendBackground));
                    OnPropertyChanged(nameof(SendOpacity));
                    OnPropertyChanged(nameof(CanReset));
                }
            }
        }
        /// <summary>
        /// Required by SetCanSend. In CanReset it counts as a change only when it differs from
        /// ZalsavexGlobals.CurrentUserId.
        /// </summary>
        public UserLookupModel ReportedBy
        {
            get => reportedBy;
            set
            {
                if (reportedBy != value)
                {
                    reportedBy = value;
                    SetCanSend();
                    OnPropertyChanged(nameof(ReportedBy));
                    OnPropertyChanged(nameof(CanSend));
                    OnPropertyChanged(nameof(SendBackground));
                    OnPropertyChanged(nameof(SendOpacity));
                    OnPropertyChanged(nameof(CanReset));
                }
            }
        }
        /// <summary>
        /// A null version blocks sending only while IsVersionRequired is true. LoadVersions clears
        /// this value before it fetches a new list.
        /// </summary>
        public Version DetectedInVersion
        {
            get => detectedInVersion;
            set
            {
                if (detectedInVersion != value)
                {
                    detectedInVersion = value;
                    SetCanSend();
                    OnPropertyChanged(nameof(DetectedInVersion));
                    OnPropertyChanged(nameof(CanSend));
                    OnPropertyChanged(nameof(SendBackground));
                    OnPropertyChanged(nameof(SendOpacity));
                    OnPropertyChanged(nameof(CanReset));
                }
            }
        }
        /// <summary>
        /// Required by SetCanSend. LoadPriorities clears this value whenever the category's
        /// priorities are refetched.
        /// </summary>
        public Priority SelectedPriority
        {
            get => selectedPriority;
            set
            {
                if (selectedPriority != value)
                {
                    selectedPriority = value;
                    SetCanSend();
                    OnPropertyChanged(nameof(SelectedPriority));
                    OnPropertyChanged(nameof(CanSend));
                    OnPropertyChanged(nameof(SendBackground));
                    OnPropertyChanged(nameof(SendOpacity));
                    OnPropertyChanged(nameof(CanReset));
                }
            }
        }
        /// <summary>
        /// Required by SetCanSend. TrySetDefaults picks a source by title substring.
        /// </summary>
        public Source SelectedSource
        {
            get => selectedSource;
            set
            {
                if (selectedSource != value)
                {
                    selectedSource = value;
                    SetCanSend();
                    OnPropertyChanged(nameof(SelectedSource));
                    OnPropertyChanged(nameof(CanSend));
                    OnPropertyChanged(nameof(SendBackground));
                    OnPropertyChanged(nameof(SendOpacity));
                    OnPropertyChanged(nameof(CanReset));
                }
            }
        }
        /// <summary>
        /// Also raises DescriptionCounterText so the description's character count stays current.
        /// </summary>
        public string Description
        {
            get => description;
            set
            {
                if(description != value)
                {
                    description = value;
                    SetCanSend();
                    OnPropertyChanged(nameof(Description));
                    OnPropertyChanged(nameof(CanSend));
                    OnPropertyChanged(nameof(SendBackground));
                    OnPropertyChanged(nameof(SendOpacity));
                    OnPropertyChanged(nameof(CanReset));
                    OnPropertyChanged(nameof(DescriptionCounterText));
                }
            }
        }
        /// <summary>
        /// No unchanged-value check. Each assignment reruns SetCanSend, and the CanSend setter that
        /// SetCanSend calls raises SendBackground and SendOpacity.
        /// </summary>
        public bool HasImageTextError { get => hasImageTextError; set { hasImageTextError = value; SetCanSend(); OnPropertyChanged(nameof(HasImageTextError)); OnPropertyChanged(nameof(CanSend)); } }
        /// <summary>
        /// Any direct assignment is overwritten by the next field change, because every required
        /// field's setter calls SetCanSend.
        /// </summary>
        public bool CanSend { get => canSend; set { canSend = value; OnPropertyChanged(nameof(CanSend)); OnPropertyChanged(nameof(SendBackground)); OnPropertyChanged(nameof(SendOpacity)); } }
        /// <summary>
        /// Reports whether the form holds anything beyond a fresh or defaulted state. The checks
        /// are tried in order and the first hit returns true. For example, with only the configured
        /// default application selected, a defaulted description and a single attachment, the
        /// result is false. Typing a title "x" makes it true.
        /// </summary>
        public bool CanReset
        {
            get
            {
                // Any non-null App.CallAddViewModel makes the form resettable, whatever its fields
                // hold.
                if (App.CallAddViewModel is not null)
                {
                    return true;
                }
                else if (ImagesWithFilenames.Count > 1)
                {
                    return true;
                }
                else if (SelectedApplication is not null && SelectedApplication.Name != AppConfig.default_zalsavex_application)
                {
                    return true;
                }
                else if (SelectedEnviroment is not null && SelectedEnviroment.Name != AppConfig.default_zalsavex_enviroment)
                {
                    return true;
                }
                else if (string.IsNullOrEmpty(Title) is false)
                {
                    return true;
                }
                else if (SelectedCategory is not null && SelectedCategory.Title != AppConfig.default_zalsavex_category)
                {
                    return true;
                }
                else if (SelectedStatus is not null)
                {
                    return true;
                }
                else if (AssignedTo is not null)
                {
                    return true;
                }
                else if (ReportedBy is not null && ZalsavexGlobals.CurrentUserId.HasValue &&
                    ZalsavexGlobals.CurrentUserId.Value != ReportedBy.Id)
                {
                    return true;
                }
                else if (DetectedInVersion is not null)
                {
                    return true;
                }
                else if (SelectedPriority is not null)
                {
                    return true;
                }
                else if (string.IsNullOrEmpty(Description) is false && Description != AppConfig.default_zalsavex_description)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Both branches read the same application resource, so the disabled look of the send
        /// button comes from SendOpacity alone.
        /// </summary>
        public Brush SendBackground
        {
            get
            {
                if (CanSend)
                {
                    return (Brush)Application.Current.Resources["SolviviaBlue"];
                }
                else
                {
                    return (Brush)Application.Current.Resources["SolviviaBlue"];
                }
            }
        }
        /// <summary>
        /// Gives full opacity while sending is allowed and half opacity otherwise.
        /// </summary>
        public double SendOpacity
        {
            get
            {
                if (CanSend)
                {
                    return 1;
                }
                else
                {
                    return 0.5;
                }
            }
        }
        /// <summary>
        /// Builds a new request object on each read. It dereferences application, category, status,
        /// reporter, source and priority without null checks. Those are exactly the fields that
        /// SetCanSend requires, so read it only while CanSend is true. Optional selections map to
        /// null ids, and both internal comments are sent as empty strings.
        /// </summary>
        public CallAddViewModel CallApplicationAddViewModel
        {
            get => new CallAddViewModel
            {
                ZALSAVEXApplicationId = SelectedApplication.Id,
                EnvironmentId = SelectedEnviroment is null ? null : SelectedEnviroment.Id,
                Title = Title,
                IsVisibleForMembers = VisibleForMembers,
                CategoryId = SelectedCategory.Id,
                SubCategoryId = SelectedSubCategory is null ? null : SelectedSubCategory.Id,
                StatusId = SelectedStatus.Id,
                AssignedToUserId = AssignedTo is null ? null : AssignedTo.Id,
                CreatedByUserId = ReportedBy.Id,
                SourceId = SelectedSource.Id,
                PriorityId = SelectedPriority.Id,
                Description = Description,
                DetectedInFullVersionId = DetectedInVersion is null ? null : DetectedInVersion.Id,
                InternalCommentZALSAVEX = "",
                InternalCommentZALSAVEXSolvivia = ""
            };
        }
        /// <summary>
        /// Only MP4 entries are disposed here, through Mp4Stream. The copy constructors hand this
        /// same collection instance on to the view model they create, which then owns it.
        /// </summary>
        ~CreateNewMeldingViewModel()
        {
            // Each copy constructor sets handedOn on its source. After a chain of copies, only the
            // newest instance, which has not been copied itself, disposes the shared entries.
            if (handedOn)
            {
                return;
            }
            foreach (var item in ImagesWithFilenames)
            {
                if (item.FileType == FileType.Mp4)
                {
                    item.Mp4Stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Bitmap.Tag must hold a string, or the cast throws. Only the file name without directory
        /// or extension is kept, so a Tag of "C:\shots\capture1.png" becomes "capture1". The lookup
        /// lists stay null until RefreshObservableCollections runs.
        /// </summary>
        public CreateNewMeldingViewModel(System.Drawing.Bitmap newAddedImage, bool asGif, string actualSavedPath)
        {
            // The flag only decides the FileType recorded on the entry. The bitmap is converted
            // the same way in both cases.
            if (asGif)
            {
                ImagesWithFilenames.Add(new ImageWithFileName(BitmapToImageSource(newAddedImage), System.IO.Path.GetFileNameWithoutExtension((string)newAddedImage.Tag),FileType.Gif, actualSavedPath));
            }
            else
            {
                ImagesWithFilenames.Add(new ImageWithFileName(BitmapToImageSource(newAddedImage), System.IO.Path.GetFileNameWithoutExtension((string)newAddedImage.Tag), FileType.Image,actualSavedPath));
            }
        }

        /// <summary>
        /// Copies through the public setters, so each assignment reruns SetCanSend. The required
        /// flags are copied after the selections, so the last SetCanSend run sees the complete
        /// state. The lookup lists, attachment list and extra files are shared with the source, not
        /// duplicated.
        /// </summary>
        public CreateNewMeldingViewModel(CreateNewMeldingViewModel createNewMeldingViewModel)
        {
            #region Assign all properties to new ViewModel
            Applications = createNewMeldingViewModel.Applications;
            Enviroments = createNewMeldingViewModel.Enviroments;
            Categories = createNewMeldingViewModel.Categories;
            SubCategories = createNewMeldingViewModel.SubCategories;
            Statuses = createNewMeldingViewModel.Statuses;
            CallApplicationUsers = createNewMeldingViewModel.CallApplicationUsers;
            Versions = createNewMeldingViewModel.Versions;
            Priorities = createNewMeldingViewModel.Priorities;
            Sources = createNewMeldingViewModel.Sources;
            SelectedApplication = createNewMeldingViewModel.SelectedApplication;
            SelectedEnviroment = createNewMeldingViewModel.SelectedEnviroment;
            SelectedSource = createNewMeldingViewModel.SelectedSource;
            Title = createNewMeldingViewModel.Title;
            SelectedCategory = createNewMeldingViewModel.SelectedCategory;
            SelectedSubCategory = createNewMeldingViewModel.SelectedSubCategory;
            SelectedStatus = createNewMeldingViewModel.SelectedStatus;
            AssignedTo = createNewMeldingViewModel.AssignedTo;
            ReportedBy = createNewMeldingViewModel.ReportedBy;
            DetectedInVersion = createNewMeldingViewModel.DetectedInVersion;
            SelectedPriority = createNewMeldingViewModel.SelectedPriority;
            Description = createNewMeldingViewModel.Description;
            CanEditAssignedTo = createNewMeldingViewModel.CanEditAssignedTo;
            CanEditReportedBy = createNewMeldingViewModel.canEditReportedBy;
            CanEditStatus = createNewMeldingViewModel.CanEditStatus;
            ImagesWithFilenames = createNewMeldingViewModel.ImagesWithFilenames;
            // Marked right after the attachment list is taken, so the source's finalizer skips the
            // MP4 entries that this instance now holds.
            createNewMeldingViewModel.handedOn = true;
            AdditionalFiles = createNewMeldingViewModel.AdditionalFiles;
            IsEnvironmentRequired = createNewMeldingViewModel.IsEnvironmentRequired;
            IsSubCategoryRequired = createNewMeldingViewModel.IsSubCategoryRequired;
            IsVersionRequired = createNewMeldingViewModel.IsVersionRequired;
            VisibleForMembers = createNewMeldingViewModel.VisibleForMembers;
            #endregion
        }

        /// <summary>
        /// Same copy as the single-argument constructor, followed by appending a new capture.
        /// VisibleForMembers is copied before the attachment list here.
        /// </summary>
        public CreateNewMeldingViewModel(CreateNewMeldingViewModel createNewMeldingViewModel, System.Drawing.Bitmap newAddedImage, bool asGif, string actualSavedPath)
        {
            #region Assign all properties to new ViewModel
            Applications = createNewMeldingViewModel.Applications;
            Enviroments = createNewMeldingViewModel.Enviroments;
            Categories = createNewMeldingViewModel.Categories;
            SubCategories = createNewMeldingViewModel.SubCategories;
            Statuses = createNewMeldingViewModel.Statuses;
            CallApplicationUsers = createNewMeldingViewModel.CallApplicationUsers;
            Versions = createNewMeldingViewModel.Versions;
            Priorities = createNewMeldingViewModel.Priorities;
            Sources = createNewMeldingViewModel.Sources;
            SelectedApplication = createNewMeldingViewModel.SelectedApplication;
            SelectedEnviroment = createNewMeldingViewModel.SelectedEnviroment;
            SelectedSource = createNewMeldingViewModel.SelectedSource;
            Title = createNewMeldingViewModel.Title;
            SelectedCategory = createNewMeldingViewModel.SelectedCategory;
            SelectedSubCategory = createNewMeldingViewModel.SelectedSubCategory;
            SelectedStatus = createNewMeldingViewModel.SelectedStatus;
            AssignedTo = createNewMeldingViewModel.AssignedTo;
            ReportedBy = createNewMeldingViewModel.ReportedBy;
            DetectedInVersion = createNewMeldingViewModel.DetectedInVersion;
            SelectedPriority = createNewMeldingViewModel.SelectedPriority;
            Description = createNewMeldingViewModel.Description;
            CanEditAssignedTo = createNewMeldingViewModel.CanEditAssignedTo;
            CanEditReportedBy = createNewMeldingViewModel.canEditReportedBy;
            CanEditStatus = createNewMeldingViewModel.CanEditStatus;
            VisibleForMembers = createNewMeldingViewModel.VisibleForMembers;
            ImagesWithFilenames = createNewMeldingViewModel.ImagesWithFilenames;
            createNewMeldingViewModel.handedOn = true;
            #endregion

            // The new entry is appended to the shared list instance, so the source instance sees
            // it as well.
            if (asGif)
            {
                ImagesWithFilenames.Add(new ImageWithFileName(BitmapToImageSource(newAddedImage), System.IO.Path.GetFileNameWithoutExtension((string)newAddedImage.Tag),FileType.Gif,actualSavedPath));
            }
            else
            {
                ImagesWithFilenames.Add(new ImageWithFileName(BitmapToImageSource(newAddedImage), System.IO.Path.GetFileNameWithoutExtension((string)newAddedImage.Tag), FileType.Image,actualSavedPath));
            }
            // Extra files and the required flags are copied after the capture is added. The flag
            // setters give the final SetCanSend run.
            AdditionalFiles = createNewMeldingViewModel.AdditionalFiles;
            IsEnvironmentRequired = createNewMeldingViewModel.IsEnvironmentRequired;
            IsSubCategoryRequired = createNewMeldingViewModel.IsSubCategoryRequired;
            IsVersionRequired = createNewMeldingViewModel.IsVersionRequired;
        }

        /// <summary>
        /// Copies the form like the other copy constructors, then appends an MP4 entry built from
        /// the stream. The finalizer later disposes that entry through its Mp4Stream.
        /// </summary>
        public CreateNewMeldingViewModel(CreateNewMeldingViewModel createNewMeldingViewModel, MemoryStream mp4, string filepath, string actualSavedPath)
        {
            #region Assign all properties to new ViewModel
            Applications = createNewMeldingViewModel.Applications;
            Enviroments = createNewMeldingViewModel.Enviroments;
            Categories = createNewMeldingViewModel.Categories;
            SubCategories = createNewMeldingViewModel.SubCategories;
            Statuses = createNewMeldingViewModel.Statuses;
            CallApplicationUsers = createNewMeldingViewModel.CallApplicationUsers;
            Versions = createNewMeldingViewModel.Versions;
            Priorities = createNewMeldingViewModel.Priorities;
            Sources = createNewMeldingViewModel.Sources;
            VisibleForMembers = createNewMeldingViewModel.VisibleForMembers;
            SelectedApplication = createNewMeldingViewModel.SelectedApplication;
            SelectedEnviroment = createNewMeldingViewModel.SelectedEnviroment;
            SelectedSource = createNewMeldingViewModel.SelectedSource;
            Title = createNewMeldingViewModel.Title;
            SelectedCategory = createNewMeldingViewModel.SelectedCategory;
            SelectedSubCategory = createNewMeldingViewModel.SelectedSubCategory;
            SelectedStatus = createNewMeldingViewModel.SelectedStatus;
            AssignedTo = createNewMeldingViewModel.AssignedTo;
            ReportedBy = createNewMeldingViewModel.ReportedBy;
            DetectedInVersion = createNewMeldingViewModel.DetectedInVersion;
            SelectedPriority = createNewMeldingViewModel.SelectedPriority;
            Description = createNewMeldingViewModel.Description;
            CanEditAssignedTo = createNewMeldingViewModel.CanEditAssignedTo;
            CanEditReportedBy = createNewMeldingViewModel.canEditReportedBy;
            CanEditStatus = createNewMeldingViewModel.CanEditStatus;
            ImagesWithFilenames = createNewMeldingViewModel.ImagesWithFilenames;
            createNewMeldingViewModel.handedOn = true;
            #endregion
            // The entry is built from the stream, the name and the saved path. No bitmap
            // conversion happens for MP4 clips.
            ImagesWithFilenames.Add(new ImageWithFileName(mp4, filepath,actualSavedPath));
            AdditionalFiles = createNewMeldingViewModel.AdditionalFiles;
            IsEnvironmentRequired = createNewMeldingViewModel.IsEnvironmentRequired;
            IsSubCategoryRequired = createNewMeldingViewModel.IsSubCategoryRequired;
            IsVersionRequired = createNewMeldingViewModel.IsVersionRequired;
        }

        /// <summary>
        /// Starts a fresh form whose only attachment is the MP4 entry. As with the bitmap
        /// constructor, the lookup lists stay null until they are refreshed.
        /// </summary>
        public CreateNewMeldingViewModel(MemoryStream mp4, string filepath, string actualSavedPath)
        {

            ImagesWithFilenames.Add(new ImageWithFileName(mp4, filepath,actualSavedPath));

        }
        /// <summary>
        /// Este método es llamado cada vez que se actualiza alguna propiedad requerida, por lo que las mismas condiciones que se necesiten para permitir el envío del ticket deberían estar aquí.
        /// </summary>
        public void SetCanSend()
        {
            // Starts from true, and each failing rule sets it to false. No rule sets it back, so
            // one failure is enough to block sending, and every rule is checked on each call.
            var canSend = true;
            if (SelectedApplication is null)
            {
                canSend = false;
            }

            if (IsEnvironmentRequired && SelectedEnviroment is null)
            {
                canSend = false;
            }

            if (string.IsNullOrEmpty(Title))
            {
                canSend = false;
            }
            else
            {
                // The length limit applies only to a non-empty title. A 500-character title
                // passes, and a 501-character title blocks sending.
                if (TitleCounter.HasValue && TitleCounter.Value > 500)
                {
                    canSend = false;
                }
            }
            if (SelectedCategory is null)
            {
                canSend = false;
            }

            if (SelectedSubCategory is null && IsSubCategoryRequired)
            {
                canSend = false;
            }
            if (SelectedStatus is null)
            {
                canSend = false;
            }
            // Reads the backing field, which holds the same value as IsVersionRequired.
            if (isVersionRequired && DetectedInVersion is null)
            {
                canSend = false;
            }
            if (SelectedPriority is null)
            {
                canSend = false;
            }
            // The request also reads the reporter and the source.
            if (ReportedBy is null || SelectedSource is null)
            {
                canSend = false;
            }
            if (string.IsNullOrEmpty(Description))
            {
                canSend = false;
            }
            else
            {
                // A description of 4000 characters passes, and one of 4001 blocks sending.
                if (DescriptionCounter.HasValue && DescriptionCounter.Value > 4000)
                {
                    canSend = false;
                }
            }
            // HasImageTextError's setter reruns this method.
            if (HasImageTextError)
            {
                canSend = false;
            }
            // Assigning through the property raises the CanSend, SendBackground and SendOpacity
            // notifications.
            CanSend = canSend;
        }

        /// <summary>
        /// Resetea la información por defecto de la vista.
        /// </summary>
        /// <returns>Regresa verdadero si se logró resetear la información.</returns>
        public bool ResetDefaults()
        {
            #region ImagesWithFileName stuff
            // Keeps only the newest attachment. With three captures, only the third remains. A
            // list with exactly one entry is left as it is.
            if (ImagesWithFilenames?.Count != 1)
            {
                var lastImage = ImagesWithFilenames.Last();
                ImagesWithFilenames?.Clear();
                ImagesWithFilenames?.Add(lastImage);
            }
            #endregion
            // Each cleared selection goes through its setter, so SetCanSend reruns and CanSend
            // ends up false. SelectedCategory, SelectedSubCategory and VisibleForMembers keep
            // their values.
            SelectedApplication = null;
            SelectedEnviroment = null;
            AssignedTo = null;
            ReportedBy = null;
            SelectedSource = null;
            Title = string.Empty;
            SelectedStatus = null;
            DetectedInVersion = null;
            SelectedPriority = null;
            Description = string.Empty;
            // Categories, SubCategories and Sources keep their contents. The other lists are
            // emptied in place and stay empty until RefreshObservableCollections or the Load
            // methods refill them.
            Applications?.Clear();
            Enviroments?.Clear();
            Statuses?.Clear();
            Versions?.Clear();
            Priorities?.Clear();
            CallApplicationUsers?.Clear();

            return true;

        }

        /// <summary>
        /// Este método se usa cuando el usuario cambia el selector de aplicación para actualizar los ambientes disponibles.
        /// </summary>
        /// <returns>Regresa verdadero si se realiza la actualización.</returns>
        public async Task<bool> LoadEnviroments()
        {

            // With no application selected, nothing is fetched and the result is still true. The
            // method returns true on every path that completes.
            if (SelectedApplication is not null)
            {
                // Cleared before the fetch, so an environment of the previous application cannot
                // stay selected against the new list.
                SelectedEnviroment = null;
                var enviroments = await App.HttpHelper.GetEnvironmentsAsync(SelectedApplication.Id);
                Enviroments = enviroments.ToObservableCollection();
            }
            return true;
        }
        /// <summary>
        /// Este método se usa cuando el usuario cambia el selector de aplicación para actualizar las versiones disponibles.
        /// </summary>
        /// <returns>Regresa verdadero si se realiza la actualización.</returns>
        public async Task<bool> LoadVersions()
        {
            // The version list depends on the environment, so run this after the environment
            // choice. Right after LoadEnviroments the environment is null, so this fetches the
            // versions of the whole application.
            if (SelectedApplication is not null)
            {
                DetectedInVersion = null;
                if (SelectedEnviroment is null)
                {
                    var versions = await App.HttpHelper.GetVersionsAsync(SelectedApplication.Id);
                    Versions = versions.ToObservableCollection();
                }
                else
                {
                    var versions = await App.HttpHelper.GetVersionsAsync(SelectedApplication.Id, (int)SelectedEnviroment.Id);
                    Versions = versions.ToObservableCollection();
                }
            }

            return true;
        }
        /// <summary>
        /// Este método se usa cuando el usuario cambia el selector de categoría para actualizar las prioridades disponibles.
        /// </summary>
        /// <returns>Regresa verdadero si se realiza la actualización.</returns>
        public async Task<bool> LoadPriorities()
        {
            // With no category selected, nothing is fetched. Otherwise the priority choice is
            // cleared before the category's priority list replaces the old one.
            if (SelectedCategory is not null)
            {
                SelectedPriority = null;
                var priorities = await App.HttpHelper.GetPrioritiesAsync((int)SelectedCategory.Id);
                Priorities = priorities.ToObservableCollection();
            }
            return true;
        }
        /// <summary>
        /// Recarga todos los diccionarios necesarios para mostrar valores en los selectores predeterminados.
        /// </summary>
        /// <returns>Regresa verdadero si se realiza la actualización.</returns>
        public async Task<bool> RefreshObservableCollections()
        {
            // The fetches run one after another, and each list is replaced as soon as it arrives.
            // An exception from a later fetch leaves the earlier lists already replaced. Versions
            // are not loaded here.
            var applications = await App.HttpHelper.GetZalsavexApplicationsAsync();
            Applications = applications.ToObservableCollection();

            var categories = await App.HttpHelper.GetCategoriesAsync();
            Categories = categories.ToObservableCollection();

            var subcategories = await App.HttpHelper.GetSubCategoriesAsync();
            SubCategories = subcategories.ToObservableCollection();

            var statuses = await App.HttpHelper.GetStatussesAsync();
            Statuses = statuses.ToObservableCollection();

            var callapplicationusers = await App.HttpHelper.GetUsersAsync();
            CallApplicationUsers = callapplicationusers.ToObservableCollection();

            var sources = await App.HttpHelper.GetSourcesAsync();
            Sources = sources.ToObservableCollection();

            // Environments depend on an application, so they are prefetched only for a configured
            // default application that exists in the fetched list. Otherwise the environment list
            // keeps its previous value.
            if (!string.IsNullOrEmpty(AppConfig.default_zalsavex_application))
            {
                var defaultApplication = applications.FirstOrDefault(x => x.Name == AppConfig.default_zalsavex_application);
                if (defaultApplication is not null)
                {
                    var enviroments = await App.HttpHelper.GetEnvironmentsAsync(defaultApplication.Id);
                    Enviroments = enviroments.ToObservableCollection();
                }
            }

            // Priorities depend on a category, so they are prefetched only for a configured
            // default category found by title.
            if (!string.IsNullOrEmpty(AppConfig.default_zalsavex_category))
            {
                var defaultCategory = categories.FirstOrDefault(x => x.Title == AppConfig.default_zalsavex_category);
                if (defaultCategory is not null)
                {
                    var priorities = await App.HttpHelper.GetPrioritiesAsync((int)defaultCategory.Id);
                    Priorities = priorities.ToObservableCollection();
                }
            }

            return true;
        }

        /// <summary>
        /// Este método asigna los valores por defecto de aplicación, entorno y categoría en caso de que haya alguno configurado para el sistema.
        /// </summary>
        /// <returns>Regresa verdadero.</returns>
        public bool TrySetDefaults()
        {
            // Calls FirstOrDefault on Applications, Enviroments, Categories, Sources and Statuses,
            // so RefreshObservableCollections must have filled them first. Setting
            // SelectedApplication here does not run LoadEnviroments. The environment default is
            // looked up in the list that the refresh loaded for the default application.
            if (!string.IsNullOrEmpty(AppConfig.default_zalsavex_application))
            {
                var defaultApp = Applications.FirstOrDefault(x => x.Name == AppConfig.default_zalsavex_application);
                if (defaultApp is not null)
                {
                    SelectedApplication = defaultApp;
                }
            }
            if (!string.IsNullOrEmpty(AppConfig.default_zalsavex_enviroment))
            {
                var defaultEnv = Enviroments.FirstOrDefault(x => x.Name == AppConfig.default_zalsavex_enviroment);
                if (defaultEnv is not null)
                {
                    SelectedEnviroment = defaultEnv;
                }
            }
            if (!string.IsNullOrEmpty(AppConfig.default_zalsavex_category))
            {
                var defaultCategory = Categories.FirstOrDefault(x => x.Title == AppConfig.default_zalsavex_category);
                if (defaultCategory is not null)
                {
                    SelectedCategory = defaultCategory;
                }
            }
            // Assigned even when the configured text is empty. An empty description keeps
            // SetCanSend false until the user types one.
            Description = AppConfig.default_zalsavex_description;
            // Prefers a source whose title contains "CaptureTool" and falls back to one containing
            // "Email". If neither matches, the source stays null and sending stays blocked.
            // string.Contains matches case-sensitively here.
            SelectedSource = Sources.FirstOrDefault(x => x.Title.Contains("CaptureTool"));
            if (SelectedSource is null)
            {
                SelectedSource = Sources.FirstOrDefault(x => x.Title.Contains("Email"));
            }

            // Picks the first status whose title contains this text. If none matches, the status
            // stays null and blocks sending.
            SelectedStatus = Statuses.FirstOrDefault(x => x.Title.Contains("Aangemeld"));
            VisibleForMembers = true;
            return true;
        }

        /// <summary>
        /// Convierte un objeto de tipo Bitmap a un BitmapImage.
        /// </summary>
        /// <param name="bitmap">El Bitmap a convertir.</param>
        /// <returns>Un BitmapImage con la imagen del parámetro anterior.</returns>
        public BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            // Saves the bitmap as BMP into memory and decodes it back as a WPF image.
            BitmapImage bitmapimage = new BitmapImage();
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                memory.Position = 0;
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad makes EndInit read the whole stream, so disposing the MemoryStream when
                // the using block ends does not break the image.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();
            }
            // Freezing makes the image read-only, so it can be used from threads other than the
            // one that created it.
            bitmapimage.Freeze();
            return bitmapimage;
        }
    }
}
