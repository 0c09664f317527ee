using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using DrataFen.Capture;
using DrataFen.Config;
using DrataFen.Enums;
using DrataFen.FFmpeg;
using DrataFen.Hotkey;
using DrataFen.Windows.Controls;
using DrataFen.Windows.Pages.SubPage;
using Gma.System.MouseKeyHook;
using Telerik.Windows.Controls;
using Point = System.Windows.Point;

namespace DrataFen.Windows
{
    public partial class RegionRecordWindow : Window, IDisposable
    {
        public static readonly int STATE_READY = 0;
        public static readonly int STATE_INTERMEDIATE = 1;
        public static readonly int STATE_SELECTED = 2;
        public static readonly int STATE_RECORDING = 3;
        public static readonly int STATE_RECORDED = 4;
        public static readonly int STATE_SAVE = 5;
        public static readonly int STATE_SHARE = 6;

        /// <summary>
        /// Which corner a resize drag anchors from is named by the mode: TL, TR, BL, BR; Move
        /// shifts the selection without resizing.
        /// </summary>
        public enum DragMode { Move, ResizeTL, ResizeTR, ResizeBL, ResizeBR }

        /// <summary>
        /// What the window records: a region the user drags out, the screen the mouse is on, or
        /// the whole desktop.
        /// </summary>
        public enum RecordingMode { Region, CurrentScreen, Fullscreen }
        public enum DeviceCap
        {
            /// <summary>
            /// These values are GDI GetDeviceCaps indexes, so they must keep these exact numbers.
            /// </summary>
            VERTRES = 10,
            DESKTOPVERTRES = 117,

            // http://pinvoke.net/default.aspx/gdi32/GetDeviceCaps.html
            LOGPIXELSY = 90,
        }

        /// <summary>
        /// Laid out as two ints, X then Y, matching the Win32 POINT struct.
        /// </summary>
        internal struct Win32Point
        {
            public int X;
            public int Y;
        }

        #region Fields

        // Selection corners (window units) and the drag state of the selection.
        private Point Cut_tl_;
        private Point Cut_br_;
        private Point p1;
        private Point p2;
        private Point last;
        private double errX;
        private double errY;
        private bool isDrag;
        private DragMode dragMode;
        private RegionCapture.LimitDrag limitDrag;
        private bool initialized;
        private bool selectionMade;
        private bool regionRecord;
        private bool fullScreenRecord;
        private bool toolbarshidden;
        private bool toggled = true;
        private IEnumerable<SimpleWindowInfo> rectSet;

        /// <summary>
        /// The selection can be moved and resized only when it was dragged out by the user; the
        /// current-screen and full-desktop modes wire no drag handlers.
        /// </summary>
        private bool showResizeButtons => regionRecord;

        // Physical pixels per window unit; set from the active screen in the constructor.
        private double scalingFactor = 1.0;
        private double initialScaling;
        private bool differentScalingFactors;
        private bool bigX;

        // Overlay elements that are built in code and added to cvsMain.
        private System.Windows.Shapes.Rectangle rect;
        private System.Windows.Shapes.Rectangle clickableRect;
        private Label countDownText;
        private RadBusyIndicator RadBusyIndicator = new RadBusyIndicator();
        private RadCallout radcallout;
        private RadCallout zalsavexCreateNewCallout;

        // Almost transparent, so the overlay still receives the clicks of the first drag.
        private readonly Brush notTransparent = new SolidColorBrush(Color.FromArgb(0x01, 0x00, 0x00, 0x00));
        // The foreground of the active tool; compared by reference.
        private readonly Brush highlightBrush = new SolidColorBrush(Color.FromRgb(0x00, 0xA2, 0xED));
        private readonly Brush solviviabluebrush = new SolidColorBrush(Color.FromRgb(0x00, 0x5C, 0xA9));

        // Recording options and the recorder.
        private int fps;
        private RecordingQualityOption recordingQualityOption;
        private bool scaleRecording;
        private int recordingScaleX;
        private int recordingScaleY;
        private bool recordAudio;
        private bool recordInputAudio;
        private bool enableBubbleOnClick = AppConfig.enableBubbleOnClick;
        private bool IsInit;
        private ScreenRecorder sr;

        // Timing of the kept segments: timer runs while recording, waitTimer while paused.
        private Stopwatch timer = new Stopwatch();
        private Stopwatch waitTimer = new Stopwatch();
        private System.Timers.Timer recordingTimer = new System.Timers.Timer();
        private DispatcherTimer t;
        private DateTime start;
        private TimeSpan recordingSeconds;
        private TimeSpan waitingSeconds;
        private TimeSpan firstTime;
        private TimeSpan secondTime;
        private List<Tuple<TimeSpan, TimeSpan>> trimmingTimeStamps = new List<Tuple<TimeSpan, TimeSpan>>();

        // Annotation tools.
        private System.Drawing.Image baseImage;
        private Func<ShapeWrapper> ShapeProvider;
        private Func<ArrowShape> ArrowShapeProvider;
        private Func<FreehandShape> FreeHandShapeProvider;
        private ShapeWrapper Placed;
        private ArrowShape PlacedArrowShape;
        private FreehandShape PlacedFreeHand;
        private int nextStep = 1;
        private readonly IEnumerable<System.Drawing.FontFamily> FontFamilies = System.Drawing.FontFamily.Families;
        private readonly int[] LineWidths = { 1, 2, 3, 5, 8 };
        private int CurrentLineWidthIdx = 2;
        private double DrawingThickness;
        private string drawingColor;
        private string pencilColor;
        private int pencilThickness;
        private Color bgCol = (Color)ColorConverter.ConvertFromString(AppConfig.default_drawing_color);

        private IKeyboardMouseEvents m_GlobalHook;

        // Results read by the opener once the window has closed (see State and GetCapture).
        internal Tuple<System.Drawing.Image, string> lastCapture;
        internal bool FileSizeExceeded;
        internal string filename;
        internal Solvivia.SiliconCore.TeamsIntegration.Models.Organization selectedOrg;
        internal Solvivia.SiliconCore.TeamsIntegration.Models.Team selectedTeam;
        internal Solvivia.SiliconCore.TeamsIntegration.Models.Channel selectedChannel;
        internal string optionalMessage;
        internal bool includeAttachment;

        /// <summary>
        /// The recording hotkeys shown on the edit buttons; RecordingHotKeys replaces it after an
        /// edit and resets the DataContext so the buttons read it again.
        /// </summary>
        public CaptureButtonsViewModel CaptureButtons { get; set; } = new CaptureButtonsViewModel(HotkeyConfig.Hotkeys);

        #endregion

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Builds the overlay for the given mode; the opener then shows the window.
        /// </summary>
        public RegionRecordWindow(RecordingMode mode)
        {
            InitializeComponent();
            DataContext = this;
            scalingFactor = getScalingFactoryForCurrentActiveScreen();
            filename = CaptureTasks.getCaptureNameStamp() + (AppConfig.output_type == OutputType.Gif ? ".gif" : ".mp4");

            // The audio check boxes toggle the flags on every change, so they start in step with
            // the settings before their handlers are attached.
            checkRecordAudio.IsChecked = App.CanRecordAudio && AppConfig.record_audio;
            checkRecordAudio.Checked += btnWithAudio_Click;
            checkRecordAudio.Unchecked += btnWithAudio_Click;
            checkRecordInputAudio.IsChecked = AppConfig.record_input_audio;
            checkRecordInputAudio.Checked += btnWithInputAudio_Click;
            checkRecordInputAudio.Unchecked += btnWithInputAudio_Click;
            checkShowClicks.IsChecked = enableBubbleOnClick;
            audioInputs.ItemsSource = App.AudioDevices;
            audioInputs.SelectedItem = App.nativeAudio.GetDefaultInputDevice();
            slOutputVolume.Value = AppConfig.output_audio_volume;
            lblOutputVolume.Content = AppConfig.output_audio_volume.ToString("0", System.Globalization.CultureInfo.InvariantCulture);
            slInputVolume.Value = AppConfig.input_audio_volume;
            lblInputVolume.Content = AppConfig.input_audio_volume.ToString("0", System.Globalization.CultureInfo.InvariantCulture);
            // The delay box shows the setting; recMinus and recPlus refresh it after a change.
            recDelaySlider.SetBinding(MahApps.Metro.Controls.NumericUpDown.ValueProperty,
                new Binding { Path = new PropertyPath(typeof(AppConfig).GetProperty(nameof(AppConfig.rec_delay))), Mode = BindingMode.TwoWay });

            // The global hook sees clicks on every window, so the click marker also shows for
            // clicks on the recorded applications.
            m_GlobalHook = Hook.GlobalEvents();
            m_GlobalHook.MouseDown += M_GlobalHook_MouseDown;

            App.AudioDevicesUpdated += App_AudioDevicesUpdated;
            Closed += (s, e) => App.AudioDevicesUpdated -= App_AudioDevicesUpdated;

            switch (mode)
            {
                case RecordingMode.Region:
                    InitializeRegionRecording();
                    break;
                case RecordingMode.CurrentScreen:
                    InitializeCurrentScreenCapture();
                    break;
                case RecordingMode.Fullscreen:
                    InitializeFullscreenRecording();
                    break;
            }
            IsInit = true;
        }

        private void M_GlobalHook_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (enableBubbleOnClick)
            {
                ClickBubble(e.Button);
            }
        }

        /// <summary>
        /// The device list changed while the window is open (a device was plugged in or out).
        /// </summary>
        private void App_AudioDevicesUpdated(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                audioInputs.ItemsSource = App.AudioDevices;
                audioInputs.Items.Refresh();
                audioInputs.SelectedItem = App.nativeAudio.GetDefaultInputDevice();
            }));
        }

        /// <summary>
        /// The chosen microphone is the device the next recording takes its input from.
        /// </summary>
        private void audioInputs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsInit && audioInputs.SelectedItem is string device)
            {
                AppConfig.audio_input_device = device;
            }
        }

        /// <summary>
        /// Physical pixels per logical pixel of one screen, e.g. 1.25 at 125 % scaling.
        /// </summary>
        private static double GetScalingFactor(System.Windows.Forms.Screen screen)
        {
            IntPtr hdc = CreateDC("DISPLAY", screen.DeviceName, null, IntPtr.Zero);
            try
            {
                int logicalScreenHeight = GetDeviceCaps(hdc, (int)DeviceCap.VERTRES);
                int physicalScreenHeight = GetDeviceCaps(hdc, (int)DeviceCap.DESKTOPVERTRES);
                return (double)physicalScreenHeight / logicalScreenHeight;
            }
            finally
            {
                DeleteDC(hdc);
            }
        }

        /// <summary>
        /// True when the monitors do not all share one scaling factor.
        /// </summary>
        private bool DifferentScalingFactors()
        {
            return System.Windows.Forms.Screen.AllScreens.Select(GetScalingFactor).Distinct().Count() > 1;
        }

        /// <summary>
        /// The scaling factor of the screen the mouse is on.
        /// </summary>
        private double getScalingFactoryForCurrentActiveScreen()
        {
            return GetScalingFactor(System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position));
        }
    }
}
