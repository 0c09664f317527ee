/*
 * Sets up a window that spans the whole virtual desktop for screen recording, in one of three
 * ways: with the active monitor preselected, with the whole screen area preselected, or with the
 * user dragging out a region. Each initializer copies recording settings from AppConfig into
 * fields and controls and shows or hides controls for the chosen output format. It then takes a
 * full-screen snapshot into baseImage and builds the selection frame, the click target and the
 * countdown label, adding them to cvsMain. The two preset paths fill Cut_tl and Cut_br from screen
 * bounds divided by scalingFactor, mark the selection as made and place the edit toolbar. The
 * region path instead wires left-button and move handlers on the window, the click target and the
 * four corner handles. SetRecordingIcon sets icons and audio control visibility from recordAudio,
 * recordInputAudio and recordingType's index, so it runs after those are set.
 */
using DrataFen.Capture;
using DrataFen.Config;
using DrataFen.Enums;
using DrataFen.Helpers;
using MahApps.Metro.IconPacks;
using NAudio.Wave;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace DrataFen.Windows
{
    /// <summary>
    /// Interaction logic for RegionRecordWindow.xaml
    /// </summary>
    public partial class RegionRecordWindow : Window
    {
        /// <summary>
        /// Prepares the window with the active monitor already selected, so no drag is needed. When
        /// startRightAway is true it also starts recording, but only after every other step below
        /// has run.
        /// </summary>
        private void InitializeCurrentScreenCapture(bool startRightAway = false)
        {
            // Only the right-button release is wired here; none of the drag handlers that the
            // region path adds are attached in this mode.
            MouseRightButtonUp += RC_MouseRightUp;
            fps = (int)AppConfig.rec_fps;
            recordingQualityOption = AppConfig.recording_quality;
            scaleRecording = AppConfig.scale_recordings;
            recordingScaleX = AppConfig.recording_scalex;
            recordingScaleY = AppConfig.recording_scaley;
            // Output audio is on only when the app reports it can record audio and the config asks
            // for it. Input audio takes the config value alone.
            recordAudio = App.CanRecordAudio && AppConfig.record_audio;
            recordInputAudio = AppConfig.record_input_audio;
            // Casts the quality enum straight to an item index, so the combo's item order must
            // match the enum's values; for example, a value of 2 selects the third item.
            recordingQuality.SelectedIndex = (int)recordingQualityOption;
            checkScaleOutPut.IsChecked = scaleRecording;
            scaleX.Value = recordingScaleX;
            scaleY.Value = recordingScaleY;
            // GIF output maps to recordingType index 1, the same index SetRecordingIcon tests to
            // hide every audio control. Scaling, quality and audio options are collapsed for it.
            if (AppConfig.output_type == OutputType.Gif)
            {
                recordingType.SelectedIndex = 1;
                recordingQuality.Visibility = Visibility.Collapsed;
                checkScaleOutPut.Visibility = Visibility.Collapsed;
                outputRes.Visibility = Visibility.Collapsed;
                scaleOutputText.Visibility = Visibility.Collapsed;
                recordingQualityText.Visibility = Visibility.Collapsed;
                checkRecordAudio.Visibility = Visibility.Collapsed;
                btnWithAudio.Visibility = Visibility.Collapsed;
                additionalOptions.Visibility = Visibility.Collapsed;
            }
            else
            {
                recordingType.SelectedIndex = 0;
                recordingQuality.Visibility = Visibility.Visible;
                checkScaleOutPut.Visibility = Visibility.Visible;
                // The output resolution fields appear only when scaling is enabled in the config.
                outputRes.Visibility = (scaleRecording ? Visibility.Visible : Visibility.Collapsed);
                scaleOutputText.Visibility = Visibility.Visible;
                recordingQualityText.Visibility = Visibility.Visible;
                btnWithAudio.Visibility = Visibility.Visible;
                checkRecordAudio.Visibility = Visibility.Visible;
                additionalOptions.Visibility = Visibility.Visible;
            }
            // Reads recordAudio, recordInputAudio and the format index, so it must run after they
            // are set above.
            SetRecordingIcon();
            // Subscribed after SelectedIndex was set above, so setting the initial format does not
            // raise RecordingType_SelectionChanged.
            recordingType.SelectionChanged += RecordingType_SelectionChanged;
            recordingQuality.Visibility = Visibility.Collapsed;
            recordingQualityText.Visibility = Visibility.Collapsed;
            checkShowDrawingOptions.IsChecked = AppConfig.show_drawing_options_for_recording;
            // Captures the entire screen into baseImage before the overlay's background and
            // elements are set up below.
            baseImage = CapUtil.TakeFullScreen();
            ShowInTaskbar = false;
            DrawingThickness = AppConfig.default_line_width;
            drawingColor = AppConfig.default_drawing_color;
            pencilColor = AppConfig.default_pencil_color;
            pencilThickness = AppConfig.default_pencil_width;
            Activated += RegionRecordWindow_Activated;
            Deactivated += RegionRecordWindow_Deactivated;
            checkShowCursor.IsChecked = AppConfig.show_cursor;
            App.FreehandZIndex = 10000;
            recordingTimer.Elapsed += RecordingTimer_Elapsed1;
            // When all monitors share one scaling factor, it is forced to 1.0 and screen bounds
            // are used unchanged as window coordinates. Otherwise the existing scalingFactor
            // divides them below.
            differentScalingFactors = DifferentScalingFactors();
            if (!differentScalingFactors)
            {
                scalingFactor = 1.0;
            }
            btnCopy.Visibility = Visibility.Collapsed;
            if (AppConfig.output_type == OutputType.MP4)
            {
                btnCopy.Visibility = Visibility.Collapsed;
            }
            // Sizes the window to the virtual desktop so that canvas coordinates start at the
            // virtual screen's top-left corner and cover every monitor.
            Top = SystemParameters.VirtualScreenTop;
            Left = SystemParameters.VirtualScreenLeft;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
            Background = notTransparent;
            // The green selection frame ignores hit tests, so clicks fall through to the elements
            // beneath it.
            rect = new()
            {
                Stroke = Brushes.Green,
                Visibility = Visibility.Visible,
                StrokeThickness = 2.5,
                IsHitTestVisible = false,
            };
            // A fill with alpha 01 is nearly invisible but, unlike a null fill, still takes mouse
            // hits. This makes the whole selection area clickable.
            clickableRect = new()
            {
                Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#01FFFFFF"),
            };
            // Starts collapsed and ignores hit tests, so it never intercepts clicks on the
            // selection.
            countDownText = new()
            {
                Foreground = Brushes.Black,
                Content = "test",
                IsHitTestVisible = false,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Visibility = Visibility.Collapsed,
                FontSize = 60
            };
            // The busy indicator hosts the frame as its content, so the frame is drawn through it
            // while the indicator itself stays hidden.
            RadBusyIndicator.Visibility = Visibility.Collapsed;
            RadBusyIndicator.BusyContent = "Saving recording";
            RadBusyIndicator.Content = rect;
            // Canvas children are layered in the order they are added: the click target sits above
            // the frame, and the countdown label sits above both.
            _ = cvsMain.Children.Add(RadBusyIndicator);
            _ = cvsMain.Children.Add(clickableRect);
            _ = cvsMain.Children.Add(countDownText);
            boxEdit.Visibility = Visibility.Collapsed;
            boxSave.Visibility = Visibility.Collapsed;
            // The true argument makes RC_MouseLeftUpRouted run even when a child control has
            // already marked the mouse-up as handled.
            AddHandler(MouseLeftButtonUpEvent, new RoutedEventHandler(RC_MouseLeftUpRouted), true);
            boxDims.Visibility = Visibility.Collapsed;
            resizeBL.Visibility = Visibility.Collapsed;
            resizeTL.Visibility = Visibility.Collapsed;
            resizeBR.Visibility = Visibility.Collapsed;
            resizeTR.Visibility = Visibility.Collapsed;
            Mouse.OverrideCursor = null;
            // Converts the active screen's pixel bounds into window coordinates. For example, a
            // screen at X=1920 with width 1920 and scalingFactor 1.5 gives Cut_tl.X=1280 and
            // Cut_br.X=2560.
            System.Drawing.Rectangle screen = RectangleHelpers.GetActiveScreenBounds0Based();
            initialScaling = getScalingFactoryForCurrentActiveScreen();
            Cut_tl = new Point(screen.X / scalingFactor, screen.Y / scalingFactor);
            Cut_br = new Point((screen.X + screen.Width) / scalingFactor, (screen.Y + screen.Height) / scalingFactor);
            // Goes straight to the Selected state because the region is already fixed, skipping
            // the drag phase.
            selectionMade = true;
            State = RegionRecordState.Selected;
            Background = null;
            // Keeps the toolbar from running past the right edge, then indents it by 10 and puts
            // it 50 above the selection's bottom. With Width 3840, toolbar width 400 and Cut_tl.X
            // 3600, Left is min(3600, 3440) + 10 = 3450.
            Canvas.SetLeft(boxEdit, Math.Min(Cut_tl.X, Width - boxEdit.ActualWidth) + 10);
            Canvas.SetTop(boxEdit, Cut_br.Y - 50);
            boxEdit.Visibility = Visibility.Visible;
            dimsSeperator.Visibility = Visibility.Visible;
            checkShowCursor.Visibility = Visibility.Visible;
            Mouse.OverrideCursor = null;
            UpdatePreview(false, false, false, false);
            // Disables, dims and removes hit testing from the width and height inputs, so the
            // preset region's size cannot be typed in.
            xDim.IsEnabled = false;
            yDim.IsEnabled = false;
            xDim.Opacity = 0.5;
            yDim.Opacity = 0.5;
            xDim.IsHitTestVisible = false;
            yDim.IsHitTestVisible = false;
            Focus();
            if (startRightAway)
            {
                StartRecording();
            }
        }

        /// <summary>
        /// Sets up the same way as the current-screen path, with three differences. The selection
        /// covers the bounds from GetScreenBounds0Based, the toolbar is placed on the primary
        /// screen, and the input-audio controls also follow the output format. It never starts
        /// recording by itself.
        /// </summary>
        private void InitializeFullscreenRecording()
        {
            // Marks this window as being in full-screen mode for code that checks
            // fullScreenRecord.
            fullScreenRecord = true;
            MouseRightButtonUp += RC_MouseRightUp;
            fps = (int)AppConfig.rec_fps;
            recordingQualityOption = AppConfig.recording_quality;
            scaleRecording = AppConfig.scale_recordings;
            recordingScaleX = AppConfig.recording_scalex;
            recordingScaleY = AppConfig.recording_scaley;
            recordAudio = App.CanRecordAudio && AppConfig.record_audio;
            recordInputAudio = AppConfig.record_input_audio;
            recordingQuality.SelectedIndex = (int)recordingQualityOption;
            checkScaleOutPut.IsChecked = scaleRecording;
            scaleX.Value = recordingScaleX;
            scaleY.Value = recordingScaleY;
            if (AppConfig.output_type == OutputType.Gif)
            {
                recordingType.SelectedIndex = 1;
                recordingQuality.Visibility = Visibility.Collapsed;
                checkScaleOutPut.Visibility = Visibility.Collapsed;
                outputRes.Visibility = Visibility.Collapsed;
                scaleOutputText.Visibility = Visibility.Collapsed;
                recordingQualityText.Visibility = Visibility.Collapsed;
                checkRecordAudio.Visibility = Visibility.Collapsed;
                btnWithAudio.Visibility = Visibility.Collapsed;
                additionalOptions.Visibility = Visibility.Collapsed;
                // Unlike the other two initializers, this branch also hides and shows the
                // input-audio button and checkbox.
                btnWithInputAudio.Visibility = Visibility.Collapsed;
                checkRecordInputAudio.Visibility = Visibility.Collapsed;
            }
            else
            {
                recordingType.SelectedIndex = 0;
                recordingQuality.Visibility = Visibility.Visible;
                checkScaleOutPut.Visibility = Visibility.Visible;
                outputRes.Visibility = (scaleRecording ? Visibility.Visible : Visibility.Collapsed);
                scaleOutputText.Visibility = Visibility.Visible;
                recordingQualityText.Visibility = Visibility.Visible;
                checkRecordAudio.Visibility = Visibility.Visible;
                btnWithAudio.Visibility = Visibility.Visible;
                additionalOptions.Visibility = Visibility.Visible;
                btnWithInputAudio.Visibility = Visibility.Visible;
                checkRecordInputAudio.Visibility = Visibility.Visible;
            }
            SetRecordingIcon();
            recordingType.SelectionChanged += RecordingType_SelectionChanged;
            recordingQuality.Visibility = Visibility.Collapsed;
            recordingQualityText.Visibility = Visibility.Collapsed;
            checkShowDrawingOptions.IsChecked = AppConfig.show_drawing_options_for_recording;
            baseImage = CapUtil.TakeFullScreen();
            ShowInTaskbar = false;
            DrawingThickness = AppConfig.default_line_width;
            drawingColor = AppConfig.default_drawing_color;
            pencilColor = AppConfig.default_pencil_color;
            pencilThickness = AppConfig.default_pencil_width;
            Activated += RegionRecordWindow_Activated;
            Deactivated += RegionRecordWindow_Deactivated;
            checkShowCursor.IsChecked = AppConfig.show_cursor;
            App.FreehandZIndex = 10000;
            recordingTimer.Elapsed += RecordingTimer_Elapsed1;
            differentScalingFactors = DifferentScalingFactors();
            if (!differentScalingFactors)
            {
                scalingFactor = 1.0;
            }
            btnCopy.Visibility = Visibility.Collapsed;
            if (AppConfig.output_type == OutputType.MP4)
            {
                btnCopy.Visibility = Visibility.Collapsed;
            }
            Top = SystemParameters.VirtualScreenTop;
            Left = SystemParameters.VirtualScreenLeft;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
            Background = notTransparent;
            rect = new()
            {
                Stroke = Brushes.Green,
                Visibility = Visibility.Visible,
                StrokeThickness = 2.5,
                IsHitTestVisible = false,
            };
            clickableRect = new()
            {
                Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#01FFFFFF"),
            };
            countDownText = new()
            {
                Foreground = Brushes.Black,
                Content = "test",
                IsHitTestVisible = false,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Visibility = Visibility.Collapsed,
                FontSize = 60
            };
            RadBusyIndicator.Visibility = Visibility.Collapsed;
            RadBusyIndicator.BusyContent = "Saving recording";
            RadBusyIndicator.Content = rect;
            _ = cvsMain.Children.Add(RadBusyIndicator);
            _ = cvsMain.Children.Add(clickableRect);
            _ = cvsMain.Children.Add(countDownText);
            boxEdit.Visibility = Visibility.Collapsed;
            boxSave.Visibility = Visibility.Collapsed;
            AddHandler(MouseLeftButtonUpEvent, new RoutedEventHandler(RC_MouseLeftUpRouted), true);
            // Also listens for left-button presses that child controls have already handled; the
            // current-screen path does not add this handler.
            AddHandler(MouseLeftButtonDownEvent, new RoutedEventHandler(RC_LMBDown), true);
            boxDims.Visibility = Visibility.Collapsed;
            resizeBL.Visibility = Visibility.Collapsed;
            resizeTL.Visibility = Visibility.Collapsed;
            resizeBR.Visibility = Visibility.Collapsed;
            resizeTR.Visibility = Visibility.Collapsed;
            Mouse.OverrideCursor = null;
            // The selection uses the overall screen bounds, while the primary screen's bounds are
            // used only to place the toolbar. This keeps the toolbar on the primary monitor even
            // when the selection spans several monitors.
            System.Drawing.Rectangle primaryScreen = RectangleHelpers.GetPrimaryScreenBounds0Based();
            System.Drawing.Rectangle screen = RectangleHelpers.GetScreenBounds0Based();
            Cut_tl = new Point(screen.X / scalingFactor, screen.Y / scalingFactor);
            Cut_br = new Point((screen.X + screen.Width) / scalingFactor, (screen.Y + screen.Height) / scalingFactor);
            // Primary-screen corners, scaled the same way as the selection corners; they are used
            // only for the toolbar position below.
            Point primary_tl = new Point(primaryScreen.X / scalingFactor, primaryScreen.Y / scalingFactor);
            Point primary_br = new Point((primaryScreen.X + primaryScreen.Width) / scalingFactor, (primaryScreen.Y + primaryScreen.Height) / scalingFactor);
            selectionMade = true;
            State = RegionRecordState.Selected;
            Background = null;
            Canvas.SetLeft(boxEdit, Math.Min(primary_tl.X, Width - boxEdit.ActualWidth) + 10);
            Canvas.SetTop(boxEdit, primary_br.Y - 50);
            Background = null;
            boxEdit.Visibility = Visibility.Visible;
            dimsSeperator.Visibility = Visibility.Visible;
            checkShowCursor.Visibility = Visibility.Visible;
            Mouse.OverrideCursor = null;
            // Passes true as the third argument, where the current-screen path passes false.
            UpdatePreview(false, false, true, false);
            xDim.IsEnabled = false;
            yDim.IsEnabled = false;
            xDim.Opacity = 0.5;
            yDim.Opacity = 0.5;
            xDim.IsHitTestVisible = false;
            yDim.IsHitTestVisible = false;
            Focus();
        }
        /// <summary>
        /// Prepares the window for the user to drag out a region: no selection is set, the resize
        /// handles are hidden and the cursor becomes a crosshair. The selection corners are then
        /// driven by the mouse handlers wired here.
        /// </summary>
        private void InitializeRegionRecording()
        {
            regionRecord = true;
            // Uses the tunnelling Preview event so RC_MouseLeftDown sees the press before any
            // child element can handle it.
            PreviewMouseLeftButtonDown += RC_MouseLeftDown;
            MouseLeftButtonUp += RC_MouseLeftUp;
            MouseMove += RC_MouseMove;
            MouseRightButtonUp += RC_MouseRightUp;
            fps = (int)AppConfig.rec_fps;
            recordingQualityOption = AppConfig.recording_quality;
            scaleRecording = AppConfig.scale_recordings;
            recordingScaleX = AppConfig.recording_scalex;
            recordingScaleY = AppConfig.recording_scaley;
            recordAudio = App.CanRecordAudio && AppConfig.record_audio;
            recordInputAudio = AppConfig.record_input_audio;
            recordingQuality.SelectedIndex = (int)recordingQualityOption;
            checkScaleOutPut.IsChecked = scaleRecording;
            scaleX.Value = recordingScaleX;
            scaleY.Value = recordingScaleY;
            if (AppConfig.output_type == OutputType.Gif)
            {
                recordingType.SelectedIndex = 1;
                recordingQuality.Visibility = Visibility.Collapsed;
                checkScaleOutPut.Visibility = Visibility.Collapsed;
                outputRes.Visibility = Visibility.Collapsed;
                scaleOutputText.Visibility = Visibility.Collapsed;
                recordingQualityText.Visibility = Visibility.Collapsed;
                checkRecordAudio.Visibility = Visibility.Collapsed;
                btnWithAudio.Visibility = Visibility.Collapsed;
                additionalOptions.Visibility = Visibility.Collapsed;
            }
            else
            {
                recordingType.SelectedIndex = 0;
                recordingQuality.Visibility = Visibility.Visible;
                checkScaleOutPut.Visibility = Visibility.Visible;
                outputRes.Visibility = (scaleRecording ? Visibility.Visible : Visibility.Collapsed);
                scaleOutputText.Visibility = Visibility.Visible;
                recordingQualityText.Visibility = Visibility.Visible;
                checkRecordAudio.Visibility = Visibility.Visible;
                btnWithAudio.Visibility = Visibility.Visible;
                additionalOptions.Visibility = Visibility.Visible;
            }
            SetRecordingIcon();
            recordingType.SelectionChanged += RecordingType_SelectionChanged;
            recordingQuality.Visibility = Visibility.Collapsed;
            recordingQualityText.Visibility = Visibility.Collapsed;
            checkShowDrawingOptions.IsChecked = AppConfig.show_drawing_options_for_recording;
            baseImage = CapUtil.TakeFullScreen();
            ShowInTaskbar = false;
            DrawingThickness = AppConfig.default_line_width;
            drawingColor = AppConfig.default_drawing_color;
            pencilColor = AppConfig.default_pencil_color;
            pencilThickness = AppConfig.default_pencil_width;
            Activated += RegionRecordWindow_Activated;
            Deactivated += RegionRecordWindow_Deactivated;
            checkShowCursor.IsChecked = AppConfig.show_cursor;
            App.FreehandZIndex = 10000;
            recordingTimer.Elapsed += RecordingTimer_Elapsed1;
            differentScalingFactors = DifferentScalingFactors();
            if (!differentScalingFactors)
            {
                scalingFactor = 1.0;
            }
            btnCopy.Visibility = Visibility.Collapsed;
            if (AppConfig.output_type == OutputType.MP4)
            {
                btnCopy.Visibility = Visibility.Collapsed;
            }
            Top = SystemParameters.VirtualScreenTop;
            Left = SystemParameters.VirtualScreenLeft;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
            // Unlike the preset paths, this path never clears this background, so the overlay
            // stays painted while the user picks a region.
            Background = notTransparent;
            rect = new()
            {
                Stroke = Brushes.Green,
                Visibility = Visibility.Visible,
                StrokeThickness = 2.5,
                IsHitTestVisible = false,
            };
            clickableRect = new()
            {
                Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#01FFFFFF"),
            };
            countDownText = new()
            {
                Foreground = Brushes.Black,
                Content = "test",
                IsHitTestVisible = false,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Visibility = Visibility.Collapsed,
                FontSize = 60
            };
            RadBusyIndicator.Visibility = Visibility.Collapsed;
            RadBusyIndicator.BusyContent = "Saving recording";
            RadBusyIndicator.Content = rect;
            _ = cvsMain.Children.Add(RadBusyIndicator);
            _ = cvsMain.Children.Add(clickableRect);
            _ = cvsMain.Children.Add(countDownText);
            boxEdit.Visibility = Visibility.Collapsed;
            boxSave.Visibility = Visibility.Collapsed;
            AddHandler(MouseLeftButtonUpEvent, new RoutedEventHandler(RC_MouseLeftUpRouted), true);
            AddHandler(MouseLeftButtonDownEvent, new RoutedEventHandler(RC_LMBDown), true);
            boxDims.Visibility = Visibility.Collapsed;
            // A press on the click target goes to Rect_MouseLeftButtonDown, while release and move
            // share the window's handlers. This lets a drag that started on the selection carry on
            // through the same code.
            clickableRect.MouseLeftButtonDown += Rect_MouseLeftButtonDown;
            clickableRect.MouseLeftButtonUp += RC_MouseLeftUp;
            clickableRect.MouseMove += RC_MouseMove;
            // Each corner handle has its own press handler so the drag knows which corner it
            // moves. All four share the release and move handlers.
            resizeBL.MouseLeftButtonDown += BL_LMBDown;
            resizeBL.MouseLeftButtonUp += RC_MouseLeftUp;
            resizeBL.MouseMove += RC_MouseMove;
            resizeTL.MouseLeftButtonDown += TL_LMBDown;
            resizeTL.MouseLeftButtonUp += RC_MouseLeftUp;
            resizeTL.MouseMove += RC_MouseMove;
            resizeBR.MouseLeftButtonDown += BR_LMBDown;
            resizeBR.MouseLeftButtonUp += RC_MouseLeftUp;
            resizeBR.MouseMove += RC_MouseMove;
            resizeTR.MouseLeftButtonDown += TR_LMBDown;
            resizeTR.MouseLeftButtonUp += RC_MouseLeftUp;
            resizeTR.MouseMove += RC_MouseMove;
            resizeBL.Visibility = Visibility.Collapsed;
            resizeTL.Visibility = Visibility.Collapsed;
            resizeBR.Visibility = Visibility.Collapsed;
            resizeTR.Visibility = Visibility.Collapsed;
            // The crosshair marks that a region must be drawn; the preset paths clear the cursor
            // override instead.
            Mouse.OverrideCursor = Cursors.Cross;
            Focus();
        }

        /// <summary>
        /// Brings the audio icons, their colours and the audio control visibility into line with
        /// the current flags and format. It has to be called again whenever recordAudio,
        /// recordInputAudio or the format selection changes.
        /// </summary>
        private void SetRecordingIcon()
        {
            // Shows a speaker icon in green when output audio is on, and a muted speaker in red
            // when it is off.
            if (recordAudio)
            {
                recordicon.Kind = PackIconFontAwesomeKind.VolumeUpSolid;
                btnWithAudio.Foreground = Brushes.LightGreen;
            }
            else
            {
                recordicon.Kind = PackIconFontAwesomeKind.VolumeMuteSolid;
                btnWithAudio.Foreground = Brushes.Red;
            }
            // The device list is shown only while input recording is on; the format check below
            // may hide it again.
            if (recordInputAudio)
            {
                inputrecordicon.Kind = PackIconFontAwesomeKind.MicrophoneSolid;
                btnWithInputAudio.Foreground = Brushes.LightGreen;
                audioInputs.Visibility = Visibility.Visible;
            }
            else
            {
                inputrecordicon.Kind = PackIconFontAwesomeKind.MicrophoneSlashSolid;
                btnWithInputAudio.Foreground = Brushes.Red;
                audioInputs.Visibility = Visibility.Collapsed;
            }
            // Runs after the icon updates, so for GIF output (index 1) every audio control ends up
            // hidden whatever the audio flags say.
            if (recordingType.SelectedIndex == 1)
            {
                btnWithAudio.Visibility = Visibility.Collapsed;
                checkRecordAudio.Visibility = Visibility.Collapsed;
                audioSeperator.Visibility = Visibility.Collapsed;
                checkRecordInputAudio.Visibility = Visibility.Collapsed;
                dimsSeperatorAudioInput.Visibility = Visibility.Collapsed;
                btnWithInputAudio.Visibility = Visibility.Collapsed;
                audioInputs.Visibility = Visibility.Collapsed;
                slInputVolume.Visibility = Visibility.Collapsed;
                lblInputVolume.Visibility = Visibility.Collapsed;
                slOutputVolume.Visibility = Visibility.Collapsed;
                lblOutputVolume.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnWithAudio.Visibility = Visibility.Visible;
                checkRecordAudio.Visibility = Visibility.Visible;
                audioSeperator.Visibility = Visibility.Visible;
                checkRecordInputAudio.Visibility = Visibility.Visible;
                btnWithInputAudio.Visibility = Visibility.Visible;
                dimsSeperatorAudioInput.Visibility = Visibility.Visible;
                slInputVolume.Visibility = Visibility.Visible;
                lblInputVolume.Visibility = Visibility.Visible;
                slOutputVolume.Visibility = Visibility.Visible;
                lblOutputVolume.Visibility = Visibility.Visible;
                // The branch above does not touch audioInputs when input recording is off, so it
                // keeps the Collapsed value set earlier in this method.
                if (recordInputAudio)
                {
                    audioInputs.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
