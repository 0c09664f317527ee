/*
 * Drives the pointer, recording, pause and restart behaviour of a region recording overlay window.
 * Mouse movement sets the cursor for the selection edges and handles, then acts on State: it snaps
 * the selection to the window under the pointer, hands the move to setP2, or drags or places the
 * frame. StartRecording goes from Selected to Recording: it may wait on a countdown, builds a
 * ScreenRecorder through ReadyRecord when sr is null, and starts it on a worker thread. From
 * Paused it resumes the recorder instead. PauseRecording records each segment's start and end in
 * trimmingTimeStamps using the shared stopwatches and TimeSpan fields, and btnRestart_Click
 * disposes the recorder and resets all of this to Selected.
 */
using DrataFen;
using DrataFen.Capture;
using DrataFen.FFmpeg;
using DrataFen.Enums;
using DrataFen.Helpers;
using DrataFen.Config;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Web;
using inputAction = System.Windows.Input.Key;
using DrawingImage = System.Drawing.Image;
using MediaBrushes = System.Windows.Media.Brushes;
using MediaColor = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
using NumericUpDown = Telerik.Windows.Controls.RadNumericUpDown;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Path = System.IO.Path;


namespace DrataFen.Windows
{
	/// <summary>
	/// Interaction logic for RegionCapture.xaml
	/// </summary>
	public partial class RegionRecordWindow : Window
    {
        /// <summary>
        /// Picks the cursor shape first. Then, unless the event is already handled, updates the
        /// selection according to State.
        /// </summary>
        private void RC_MouseMove(object sender, MouseEventArgs e)
        {
            // Edge cursors apply only when no shape or arrow tool is active, the frame isn't
            // recording, paused or recorded, the pointer is directly over clickableRect, and
            // resize buttons are shown.
            if (ShapeProvider == null
                && ArrowShapeProvider == null
                && State != RegionRecordState.Recording
                && State != RegionRecordState.Paused
                && State != RegionRecordState.Recorded
                && clickableRect.IsMouseDirectlyOver
                && showResizeButtons)
            {
                // Compared against the corners Cut_tl and Cut_br with a tolerance of 20 passed to
                // CloseEnoughForMe.
                Point mousePoint = PointToScreenCorrected(Mouse.GetPosition(this));

                // The horizontal edges are tested first, so a pointer near both a horizontal and a
                // vertical edge, as at a corner, gets the north-south cursor.
                if (CloseEnoughForMe(mousePoint.Y, Cut_tl.Y, 20d) || CloseEnoughForMe(mousePoint.Y, Cut_br.Y, 20d))
                {
                    this.Cursor = Cursors.SizeNS;
                }
                else if (CloseEnoughForMe(mousePoint.X, Cut_tl.X, 20d) || CloseEnoughForMe(mousePoint.X, Cut_br.X, 20d))
                {
                    this.Cursor = Cursors.SizeWE;
                }
                else if (btnFreeHand.Foreground != highlightBrush)
                {
                    this.Cursor = Cursors.SizeAll;
                }
            }
            else if (resizeTR.IsMouseDirectlyOver || resizeBL.IsMouseDirectlyOver)
            {
                this.Cursor = Cursors.SizeNESW;
            }
            else if (resizeTL.IsMouseDirectlyOver || resizeBR.IsMouseDirectlyOver)
            {
                this.Cursor = Cursors.SizeNWSE;
            }
            else
            {
                // A Hand cursor set elsewhere is kept. Any other cursor falls back to Arrow.
                if (this.Cursor != Cursors.Hand)
                {
                    this.Cursor = Cursors.Arrow;
                }
            }

            if (!e.Handled)
            {
                // Before a region is chosen, the selection snaps to the window under the pointer, if
                // window highlighting is enabled in the settings. Once recording starts the
                // recorder's area is fixed, so the frame stays where it is.
                if (State == RegionRecordState.Ready && rectSet != null && showResizeButtons)
                {
                    if (AppConfig.cap_window_highlight)
                    {
                        try
                        {
                            // The virtual screen origin is added to the pointer to get desktop
                            // coordinates, the space the window rectangles in rectSet are tested
                            // in. For example, with a monitor to the left (VirtualScreen.Left =
                            // -1920), a pointer at X 100 becomes -1820.
                            var mousePoint = this.PointToScreen(Mouse.GetPosition(this));
                            SimpleWindowInfo rCapture;
                            // Among visible, non-minimised, non-cloaked windows that contain the
                            // pointer, the smallest by area wins, so a small window lying inside a
                            // larger one is picked over the larger one. First() throws
                            // InvalidOperationException when no window contains the pointer.
                            rCapture = rectSet
                                .Where(i => i.WindowInfo.IsVisible && !i.WindowInfo.IsMinimized && !i.WindowInfo.IsCloaked)
                                .Where(i => {
                                    var rect = i.Rectangle;
                                    return rect.Contains(new System.Drawing.Point((int)mousePoint.X + System.Windows.Forms.SystemInformation.VirtualScreen.Left, (int)mousePoint.Y + System.Windows.Forms.SystemInformation.VirtualScreen.Top));
                                })
                                .OrderBy(i => i.Rectangle.Width * i.Rectangle.Height)
                                .First();
                            // Subtracting the virtual screen origin converts the window back to
                            // overlay coordinates, and Cut_br is the far corner (X + Width). For
                            // example, X -1820 and Width 800 with VirtualScreenLeft -1920 gives
                            // Cut_tl.X 100 and Cut_br.X 900.
                            Cut_tl = new Point(rCapture.Rectangle.X - SystemParameters.VirtualScreenLeft, rCapture.Rectangle.Y - SystemParameters.VirtualScreenTop);
                            Cut_br = new Point(rCapture.Rectangle.X + rCapture.Rectangle.Width - SystemParameters.VirtualScreenLeft, rCapture.Rectangle.Y + rCapture.Rectangle.Height - SystemParameters.VirtualScreenTop);
                            UpdatePreview();
                        }
                        catch (InvalidOperationException)
                        {
                            // With no window under the pointer, the selection keeps its last
                            // position and the busy indicator is hidden.
                            RadBusyIndicator.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else if (State == RegionRecordState.Intermediate && showResizeButtons)
                {
                    // The event is marked handled before setP2 runs for this move.
                    e.Handled = true;
                    setP2();
                }
                else
                {
                    if (isDrag && showResizeButtons)
                    {
                        // The width and height boxes' TextChanged handlers are detached for the
                        // drag, so text changes made during DragMove don't run them. They are
                        // reattached right after.
                        xDim.TextChanged -= xDim_TextChanged;
                        yDim.TextChanged -= yDim_TextChanged;
                        DragMove(sender, e);
                        xDim.TextChanged += xDim_TextChanged;
                        yDim.TextChanged += yDim_TextChanged;
                    }
                    else
                    {
                        // With no drag in progress, the movement goes to PlaceMoveMouse.
                        PlaceMoveMouse(e);
                    }
                }
            }
        }
        /// <summary>
        /// Revert reuses the right-button-up handler, passing on its own sender and arguments.
        /// </summary>
        private void BtnRevert_Click(object sender, RoutedEventArgs e)
        {
            RC_MouseRightUp(sender, e);
        }
        /// <summary>
        /// Builds the recorder options from the selection, window fields and AppConfig, and creates
        /// sr without starting it. StartRecording calls this only when sr is null.
        /// </summary>
        private void ReadyRecord()
        {
            bool isRecording = false;
            int fPS = fps;

            // GIF output is captured at a fixed 15 fps, and any other type uses the fps field.
            if (AppConfig.output_type == OutputType.Gif)
            {
                fPS = 15;
            }

            isRecording = true;

            rect.Stroke = MediaBrushes.Green;
            // Cut_tl is in overlay units: scaling gives pixels, then the screen bounds origin
            // moves it to desktop pixels. For example, X 100 at scalingFactor 1.5 with si.X -1920
            // gives 150 - 1920 = -1770.
            double captureTopLeftX = Cut_tl.X * scalingFactor;
            double captureTopLeftY = Cut_tl.Y * scalingFactor;
            var si = RectangleHelpers.GetScreenBounds();
            captureTopLeftX += si.X;
            captureTopLeftY += si.Y;
            // Volumes stored as percentages become fractions rounded to two decimals. For example,
            // 75 becomes 0.75 and 33.333 becomes 0.33.
            decimal vol = decimal.Round((decimal)AppConfig.output_audio_volume / 100, 2);
            decimal input_vol = decimal.Round((decimal)AppConfig.input_audio_volume / 100, 2);
            // Output goes to the temp folder under a timestamped .mp4 name. CaptureArea moves the
            // origin 5 pixels in and takes 10 units off rect's size before scaling. For example,
            // rect.Width 810 at scalingFactor 1.5 gives (810 - 10) * 1.5 = 1200 pixels.
            ScreencastOptions screencastOptions = new ScreencastOptions
            {
                FFmpeg = FFMpegManager.GetFFmpegOptions(),
                OutputPath = Path.GetTempPath() + CaptureTasks.getCaptureNameStamp() + ".mp4",
                FPS = fPS,
                IsRecording = true,
                RecordingQualityOption = isRecording ? RecordingQualityOption.Normal : recordingQualityOption,
                RecordAudio = recordAudio,
                RecordInput = recordInputAudio,
                RecordInputDevice = App.nativeAudio.GetDefaultInputDevice(),
                RecordAudioVolume = vol,
                InputAudioVolume = input_vol,
                ScaleRecording = scaleRecording,
                ScaleRecordingX = recordingScaleX,
                ScaleRecordingY = recordingScaleY,
                CaptureArea = new System.Drawing.Rectangle((int)captureTopLeftX + 5, (int)captureTopLeftY + 5, (int)(((rect.Width / 2d * 2d) - 10d) * scalingFactor), (int)(((rect.Height / 2d * 2d) - 10d) * scalingFactor))
            };

            // The capture rectangle is passed both inside the options and as a separate argument.
            sr = new ScreenRecorder(ScreenRecordOutput.FFmpeg, screencastOptions, new Screenshot(), screencastOptions.CaptureArea);
        }
        /// <summary>
        /// Shows a one-second-per-tick countdown over the capture area for AppConfig.rec_delay
        /// seconds, with recordDelayStack dimmed and unclickable. Returns false early when State
        /// has become Selected. In that case the text and the dimming are left as they are, and
        /// btnRestart_Click, which sets Selected, restores both.
        /// </summary>
        private async Task<bool> AwaitCountDown()
        {
            recordDelayStack.IsHitTestVisible = false;
            recordDelayStack.Opacity = .6;
            countDownText.Visibility = Visibility.Visible;
            if (fullScreenRecord)
            {
                Rectangle primaryMonitorBounds = RectangleHelpers.GetPrimaryScreenBounds0Based();
                // In full-screen mode this local Cut_tl shadows the field: the primary monitor's
                // pixel origin is divided by scalingFactor to place the text in overlay units. The
                // text's size is taken from the primary screen's pixel bounds.
                Point Cut_tl = new Point(primaryMonitorBounds.X / scalingFactor, primaryMonitorBounds.Y / scalingFactor);
                countDownText.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                countDownText.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                Canvas.SetLeft(countDownText, (Cut_tl.X));
                Canvas.SetTop(countDownText, (Cut_tl.Y));
            }
            else
            {
                countDownText.Width = rect.Width;
                countDownText.Height = rect.Height;
                Canvas.SetLeft(countDownText, Cut_tl.X);
                Canvas.SetTop(countDownText, Cut_tl.Y);
            }
            int delay = (int)AppConfig.rec_delay;
            // State is checked before each tick, so a delay of 3 shows 3, 2, 1 for a second each.
            // A cancel during the final second isn't seen here, which is why StartRecording checks
            // State again after awaiting.
            for (int i = delay; i > 0; i--)
            {
                if (State == RegionRecordState.Selected)
                {
                    return false;
                }
                countDownText.Content = i.ToString();
                await Task.Delay(1000);
            }
            countDownText.Visibility = Visibility.Hidden;
            recordDelayStack.IsHitTestVisible = true;
            recordDelayStack.Opacity = 1f;
            return true;
        }

        /// <summary>
        /// The getter returns toolbarshidden. The setter stores the value and makes boxDims and
        /// boxEdit visible.
        /// </summary>
        public bool ToolbarsHidden
        {
            get
            {
                return toolbarshidden;
            }
            set
            {
                toolbarshidden = value;
                if (value)
                {
                    boxDims.Visibility = Visibility.Visible;
                    boxEdit.Visibility = Visibility.Visible;
                }
                else
                {
                    boxDims.Visibility = Visibility.Visible;
                    boxEdit.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// StartRecording either starts or resumes, depending on State.
        /// </summary>
        private async void BtnRecord_Click(object sender, RoutedEventArgs e)
        {
            StartRecording();
        }
        
        /// <summary>
        /// Reads the cursor through the native GetCursorPos call in screen coordinates rather than
        /// relative to this window. ClickBubble divides the result by scalingFactor.
        /// </summary>
        public static System.Windows.Point GetMousePosition2()
        {
            System.Windows.Point point = new System.Windows.Point();

            

            Win32Point w32Mouse = new Win32Point();
            GetCursorPos(ref w32Mouse);
            point.X = w32Mouse.X;
            point.Y = w32Mouse.Y;

           

            return point;
        }

        /// <summary>
        /// While State is Recording, draws a translucent circle at the cursor on cvsMain, grows its
        /// radii from 5 to 40, then removes it. Only one marker exists at a time, because the
        /// FindName check skips new ones until the Completed handler unregisters the name.
        /// </summary>
        private void ClickBubble(System.Windows.Forms.MouseButtons mouseButtons = System.Windows.Forms.MouseButtons.Left)
        {
            if(this.State == RegionRecordState.Recording)
            {
                if (this.FindName("MyEllipseGeometry") == null)
                {
                    Point mousePoint = GetMousePosition2();
                    // Dividing by scalingFactor turns cursor pixels into canvas units. For
                    // example, X 300 at 1.5 becomes 200.
                    mousePoint.X = mousePoint.X / scalingFactor;
                    mousePoint.Y = mousePoint.Y / scalingFactor;
                    System.Windows.Shapes.Path myPath = null;
                    // A left click gets yellow and any other button red. Both use alpha 75 of 255,
                    // a 2-unit stroke and the same stroke brush.
                    if (mouseButtons == System.Windows.Forms.MouseButtons.Left)
                    {
                        myPath = new System.Windows.Shapes.Path();
                        System.Windows.Media.Color colour = System.Windows.Media.Colors.Yellow;
                        colour.A = 75;
                        // A left-click marker is filled with this yellow brush.
                        System.Windows.Media.SolidColorBrush myBrush = new System.Windows.Media.SolidColorBrush(colour);
                        myPath.Fill = myBrush;
                        myPath.Stroke = solviviabluebrush;
                        myPath.StrokeThickness = 2;
                    }
                    else
                    {
                        myPath = new System.Windows.Shapes.Path();


                        System.Windows.Media.Color colour = System.Windows.Media.Colors.Red;
                        colour.A = 75;
                        myPath.Fill = new System.Windows.Media.SolidColorBrush(colour);

                        myPath.Stroke = solviviabluebrush;
                        myPath.StrokeThickness = 2;
                    }


                    // Create a circle and add it to the Canvas
                    System.Windows.Media.EllipseGeometry myEllipseGeometry = new System.Windows.Media.EllipseGeometry();

                    myEllipseGeometry.Center = new Point(mousePoint.X, mousePoint.Y);
                    myEllipseGeometry.RadiusX = 5;
                    myEllipseGeometry.RadiusY = 5;
                    // The geometry must be registered by name for Storyboard.SetTargetName to find
                    // it. If the name is still held, RegisterName throws and the name is moved to
                    // this geometry.
                    try
                    {
                        this.RegisterName("MyEllipseGeometry", myEllipseGeometry);
                    }
                    catch (Exception)
                    {
                        this.UnregisterName("MyEllipseGeometry");
                        this.RegisterName("MyEllipseGeometry", myEllipseGeometry);
                    }

                    myPath.Data = myEllipseGeometry;
                    // The marker goes under the annotations, so Undo and Reset still find the
                    // newest annotation as the last child.
                    cvsMain.Children.Insert(0, myPath);

                    // Animate the circle by using a DoubleAnimation to 
                    // animate the RadiusX and RadiusY properties.
                    ParallelTimeline parallelTimeline = new ParallelTimeline();

                    // With no From or Duration set, each radius animates from its current 5 to 40
                    // over the default one second. SpeedRatio 3 makes this about a third of a
                    // second.
                    DoubleAnimation xRadiusAnimation = new DoubleAnimation();
                    xRadiusAnimation.To = 40;

                    DoubleAnimation yRadiusAnimation = new DoubleAnimation();
                    yRadiusAnimation.To = 40;

                    parallelTimeline.Children.Add(xRadiusAnimation);
                    parallelTimeline.Children.Add(yRadiusAnimation);

                    // The target name is set once on the parallel timeline and reaches both child
                    // animations, while each child gets its own property.
                    Storyboard.SetTargetName(parallelTimeline, "MyEllipseGeometry");
                    Storyboard.SetTargetProperty(xRadiusAnimation, new PropertyPath(System.Windows.Media.EllipseGeometry.RadiusXProperty));
                    Storyboard.SetTargetProperty(yRadiusAnimation, new PropertyPath(System.Windows.Media.EllipseGeometry.RadiusYProperty));

                    // Create a Storyboard to contain and apply the animations.
                    Storyboard myStoryboard = new Storyboard();
                    myStoryboard.Children.Add(parallelTimeline);
                    myStoryboard.SpeedRatio = 3;


                    // Begin the animation
                    myPath.Loaded += delegate (object sender, RoutedEventArgs args)
                    {
                        try
                        {
                            // Wait until the Path Loads before starting the animation
                            myStoryboard.Begin(myPath);


                        }
                        catch (Exception e) { }

                    };
                    myStoryboard.Completed += (s, e) =>
                    {
                        // On completion the circle is cleared, the path leaves the canvas and the
                        // name is freed, which lets the next click draw a new marker.
                        myPath.Data = null;
                        cvsMain.Children.Remove(myPath);
                        try
                        {
                            this.UnregisterName("MyEllipseGeometry");
                        }
                        catch { }
                    };
                }
            }
            
        }


        /// <summary>
        /// Handles both a first start from Selected and a resume from Paused. The hotkey buttons
        /// and the other controls above the first branch change whatever the state.
        /// </summary>
        public async void StartRecording()
        {
            btncancelgoback.Visibility = Visibility.Collapsed;
            boxDims.Opacity = 0;
            ToolbarsHidden = true;
            recordingType.IsHitTestVisible = false;
            btnEditRecordHotKey.IsHitTestVisible = false;
            btnEditStopRecordHotKey.IsHitTestVisible = false;
            btnPauseRecordingHotKey.IsHitTestVisible = false;
            btnShowHideToolsHotKey.IsHitTestVisible = false;
            if (State == RegionRecordState.Selected)
            {
                // clickableRect stays visible while a shape, arrow or free-hand tool is active.
                if (ShapeProvider == null
                    && ArrowShapeProvider == null
                    && FreeHandShapeProvider == null)
                {
                    clickableRect.Visibility = Visibility.Collapsed;
                }
                SetRecordingIcon();

                recordingQuality.Visibility = Visibility.Collapsed;
                checkScaleOutPut.Visibility = Visibility.Collapsed;
                outputRes.Visibility = Visibility.Collapsed;
                btnWithAudio.Visibility = Visibility.Collapsed;
                checkRecordAudio.Visibility = Visibility.Collapsed;
                recordingQualityText.Visibility = Visibility.Collapsed;
                scaleOutputText.Visibility = Visibility.Collapsed;


                recordingType.Visibility = Visibility.Collapsed;
                outputTypeText.Visibility = Visibility.Collapsed;
                dimsSeperator2.Visibility = Visibility.Collapsed;
                // The output settings are read from the controls here because ReadyRecord builds
                // the options from these fields.
                scaleRecording = checkScaleOutPut.IsChecked.Value;
                recordingQualityOption = (RecordingQualityOption)recordingQuality.SelectedIndex;
                recordingScaleX = Convert.ToInt32(scaleX.Value);
                recordingScaleY = Convert.ToInt32(scaleY.Value);

                recordingType.IsHitTestVisible = false;

                resizeBL.Visibility = Visibility.Collapsed;
                resizeTL.Visibility = Visibility.Collapsed;
                resizeBR.Visibility = Visibility.Collapsed;
                resizeTR.Visibility = Visibility.Collapsed;
                xDim.Visibility = Visibility.Collapsed;
                yDim.Visibility = Visibility.Collapsed;
                dimsSeperator.Visibility = Visibility.Collapsed;
                xText.Visibility = Visibility.Collapsed;
                checkShowDrawingOptions.Margin = new Thickness(7d, 0, 7d, 0);
                boxSave.Visibility = Visibility.Hidden;

                // The cursor choice is read before its check box is hidden and is passed to the
                // recorder's start call below.
                bool withCursor = checkShowCursor.IsChecked.Value;
                checkShowCursor.Visibility = Visibility.Collapsed;
                dimsSeperator.Visibility = Visibility.Collapsed;
                // State becomes Recording before the countdown, so a restart during the countdown,
                // which sets Selected, is seen by AwaitCountDown and by the check below.
                State = RegionRecordState.Recording;

                if (AppConfig.rec_delay != 0)
                {
                    var continueRecord = await AwaitCountDown();
                }

                // This also catches a restart during the countdown's final second, which
                // AwaitCountDown doesn't see.
                if (this.State == RegionRecordState.Selected)//the user cancelled the process
                {
                    return;
                }
                // A recorder left from an earlier run is reused. Restart sets sr to null, so the
                // next start builds one for the current selection.
                if (sr == null)
                {
                    ReadyRecord();
                }
                rect.Stroke = MediaBrushes.Red;

                recordDelayStack.Visibility = Visibility.Hidden;
                // The displayed duration restarts at zero and recordingTimer ticks every 1000 ms.
                RecordingTimer = TimeSpan.Zero;
                if (btnShowHideToolsHotKey.Visibility == Visibility.Visible)
                {
                    btnStop.Visibility = Visibility.Visible;
                    btnEditStopRecordHotKey.Visibility = Visibility.Visible;
                    RecordTimer.Visibility = Visibility.Visible;
                    recordTimerDuration.Visibility = Visibility.Visible;
                    btnRestart.Visibility = Visibility.Visible;
                }
                recordingTimer.Interval = 1000;
                recordingTimer.Start();

                btnRecord.Foreground = MediaBrushes.Red;
                btnPause.Opacity = 1;
                btnStop.Opacity = 1;
                btnPause.IsHitTestVisible = true;
                btnStop.IsHitTestVisible = true;

                // Only with AppConfig.allow_stop_start_recording is the timer stopwatch started
                // and the pause controls shown. PauseRecording reads that stopwatch to measure
                // each segment.
                if (AppConfig.allow_stop_start_recording)
                {
                    timer.Start();

                    if (btnShowHideToolsHotKey.Visibility == Visibility.Visible)
                    {
                        btnPause.Visibility = Visibility.Visible;
                        btnPauseRecordingHotKey.Visibility = Visibility.Visible;
                    }
                }

                // The recorder is started off the UI thread, and the method resumes here when that
                // call returns.
                await Task.Run(() => sr.StartRecording(withCursor));
            }
            else if (State == RegionRecordState.Paused)
            {
                if (ShapeProvider == null
                    && ArrowShapeProvider == null && FreeHandShapeProvider == null)
                {
                    clickableRect.Visibility = Visibility.Collapsed;
                }
                boxSave.Visibility = Visibility.Hidden;

                if (AppConfig.rec_delay != 0)
                {
                    var continueRecord = await AwaitCountDown();
                }

                if (this.State == RegionRecordState.Selected)//the user cancelled the process
                {
                    return;
                }
                // waitTimer has timed the pause, countdown included, because it stops only after
                // the countdown. firstTime becomes the previous segment's end plus the pause. For
                // example, with secondTime 10 s and a 4 s pause, the next segment starts at 14 s.
                waitTimer.Stop();
                
                rect.Stroke = MediaBrushes.Red;
                firstTime = secondTime + waitTimer.Elapsed;
                // Restart zeroes the stopwatch so the next pause measures only the new segment.
                timer.Restart();
                recordingTimer.Start();

                recordDelayStack.Visibility = Visibility.Hidden;
                btnRecord.Foreground = MediaBrushes.Red;
                boxSave.Visibility = Visibility.Collapsed;
                State = RegionRecordState.Recording;
                if (btnShowHideToolsHotKey.Visibility == Visibility.Visible && AppConfig.allow_stop_start_recording)
                {
                    btnPause.Visibility = Visibility.Visible;
                    btnPauseRecordingHotKey.Visibility = Visibility.Visible;
                }
                btnRecord.Content = "\uf111";
                // The TeamsClientApplication button appears only when authenticated and the
                // connection check passes. If authenticated but the check fails, the session and
                // user are cleared and the main screen's status is refreshed.
                if (App.TeamsClientApplication.Authenticated && Helpers.Helpers.CheckForInternetConnection())
                {
                    btnTeams.Visibility = Visibility.Visible;
                }
                else if (App.TeamsClientApplication.Authenticated)
                {
                    App.TeamsClientApplication.Authenticated = false;
                    App.TeamsUser = null;
                    App.MainScreen.SetTeamsStatus();

                }
                await Task.Run(() => sr.ResumeRecording());
            }
        }
        private async void btnPause_Click(object sender, RoutedEventArgs e)
        {
            PauseRecording();
        }
        /// <summary>
        /// Hides the audio controls, re-enables the hotkey buttons, closes the current segment's
        /// timing, and pauses the recorder off the UI thread. State becomes Paused before that
        /// call, and the record button's glyph changes only after it returns.
        /// </summary>
        public async void PauseRecording()
        {
            btncancelgoback.Visibility = Visibility.Collapsed;
            checkRecordAudio.Visibility = Visibility.Collapsed;
            checkRecordInputAudio.Visibility = Visibility.Collapsed;

            audioInputs.Visibility = Visibility.Collapsed;
            slInputVolume.Visibility = Visibility.Collapsed;
            lblInputVolume.Visibility = Visibility.Collapsed;
            dimsSeperatorAudioInput.Visibility = Visibility.Collapsed;
            btnWithInputAudio.Visibility = Visibility.Collapsed;
            btnWithAudio.Visibility = Visibility.Collapsed;
            slOutputVolume.Visibility = Visibility.Collapsed;
            lblOutputVolume.Visibility = Visibility.Collapsed;
            audioSeperator.Visibility = Visibility.Collapsed;
            btnPauseRecordingHotKey.Visibility = Visibility.Collapsed;
            btnEditRecordHotKey.IsHitTestVisible = true;
            btnEditStopRecordHotKey.IsHitTestVisible = true;
            btnPauseRecordingHotKey.IsHitTestVisible = true;
            btnShowHideToolsHotKey.IsHitTestVisible = true;
            boxDims.Opacity = 1;
            rect.Stroke = MediaBrushes.Orange;
            btnPause.Visibility = Visibility.Collapsed;

            // Each pair is a segment's start and end on a timeline that includes pauses. For
            // example, 10 s recorded from 0 gives (0, 10). After a 4 s pause and 6 s more,
            // StartRecording's firstTime of 14 gives (14, 20).
            recordingSeconds = timer.Elapsed;
            secondTime = firstTime + recordingSeconds;
            trimmingTimeStamps.Add(new Tuple<TimeSpan, TimeSpan>(firstTime, secondTime));

            timer.Stop();
            // waitTimer starts timing the pause, which the resume path in StartRecording adds to
            // firstTime.
            waitTimer.Restart();
            recordingTimer.Stop();

            boxDims.Visibility = Visibility.Visible; ;
            
            btnRecord.Foreground = MediaBrushes.Orange;

            State = RegionRecordState.Paused;
            await Task.Run(() => sr.PauseRecording());
            btnRecord.Content = "\uf04b";
        }
        /// <summary>
        /// Stops and disposes the recorder, clears lastCapture, raises btnReset's Click as if
        /// pressed, restores the selection, drawing and hotkey controls, and returns State to
        /// Selected.
        /// </summary>
        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = null;
            btnRestart.Visibility = Visibility.Collapsed;
            sr?.StopRecording();
            sr?.Dispose();
            sr = null;
            lastCapture = null;
            sep.Visibility = Visibility.Visible;
            btnShowHideToolsHotKey.Visibility = Visibility.Visible;
            btnReset.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            checkShowDrawingOptions.Margin = new Thickness(0d, 0, 12d, 0);
            sr = null;
            btncancelgoback.Visibility = Visibility.Visible;
            btnRecord.Content = "\uf111";

            countDownText.Visibility = Visibility.Hidden;
            clickableRect.Visibility = Visibility.Visible;
            clickableRect.IsHitTestVisible = true;
            // Selected is the state AwaitCountDown and the checks in StartRecording look for to
            // abandon a start or resume still waiting on the countdown.
            State = RegionRecordState.Selected;
            recordTimerDuration.Visibility = Visibility.Hidden;
            RecordTimer.Visibility = Visibility.Hidden;
            recordDelayStack.Visibility = Visibility.Visible;
            recordDelayStack.IsEnabled = true;
            recordDelayStack.Opacity = 1;
            recordDelayStack.IsHitTestVisible = true;
            boxDims.Visibility = Visibility.Visible;
            btnReset.Visibility = Visibility.Visible;
            rect1.Visibility = Visibility.Visible;
            recordingType.Visibility = Visibility.Visible;
            dimsSeperator2.Visibility = Visibility.Collapsed;
            outputTypeText.Visibility = Visibility.Visible;
            btnUndoAll.Visibility = Visibility.Visible;
            rect2.Visibility = Visibility.Visible;
            btnStep.Visibility = Visibility.Visible;
            btnBox.Visibility = Visibility.Visible;
            btnArrow.Visibility = Visibility.Visible;
            rect3.Visibility = Visibility.Visible;
            btnText.Visibility = Visibility.Visible;
            btnTextWithArrow.Visibility = Visibility.Visible;
            rect4.Visibility = Visibility.Visible;
            btnHighlight.Visibility = Visibility.Visible;
            btnPixelate.Visibility = Visibility.Visible;
            btnBlur.Visibility = Visibility.Visible;
            btnToggleTools.Visibility = Visibility.Collapsed;
            recttoggle.Visibility = Visibility.Collapsed;
            rect5.Visibility = Visibility.Visible;
            btnFreeHand.Visibility = Visibility.Visible;
            btnDeleteFreeHand.Visibility = Visibility.Visible;
            checkShowDrawingOptions.Visibility = Visibility.Visible;
            rect.Stroke = MediaBrushes.Green;
            btnRecord.Visibility = Visibility.Visible;
            btnEditRecordHotKey.Visibility = Visibility.Visible;
            btnRecordSeperator.Visibility = Visibility.Visible;
            btnRecord.Foreground = MediaBrushes.White;
            btnStop.Visibility = Visibility.Collapsed;
            btnEditStopRecordHotKey.Visibility = Visibility.Collapsed;
            btnRecord.IsEnabled = true;
            btnRecord.IsHitTestVisible = true;
            btnPause.Visibility = Visibility.Collapsed;
            boxSave.Visibility = Visibility.Hidden;
            clickableRect.Visibility = Visibility.Visible;
            recordingType.IsHitTestVisible = true;

            

            // Stop and pause stay visible but half transparent and unclickable until
            // StartRecording enables them.
            btnStop.Visibility = Visibility.Visible;
            btnStop.Opacity = 0.5;
            btnStop.IsHitTestVisible = false;
            btnPause.Visibility = Visibility.Visible;
            btnPause.IsHitTestVisible = false;
            btnPause.Opacity = 0.5;
            toggleStack.Visibility = Visibility.Visible;

            btnEditRecordHotKey.Visibility = Visibility.Visible;
            btnEditStopRecordHotKey.Visibility = Visibility.Visible;
            btnEditStopRecordHotKey.IsHitTestVisible = true;
            btnPauseRecordingHotKey.Visibility = Visibility.Visible;
            btnPauseRecordingHotKey.IsHitTestVisible = true;
            btnFilledSquare.Visibility = Visibility.Visible;
            // The resize handles come back only when showResizeButtons is set.
            if (showResizeButtons)
            {
                resizeBL.Visibility = Visibility.Visible;
                resizeTL.Visibility = Visibility.Visible;
                resizeBR.Visibility = Visibility.Visible;
                resizeTR.Visibility = Visibility.Visible;
            }
            xDim.Visibility = Visibility.Visible;
            yDim.Visibility = Visibility.Visible;
            dimsSeperator.Visibility = Visibility.Visible;
            xText.Visibility = Visibility.Visible;
            boxSave.Visibility = Visibility.Hidden;
            checkShowCursor.Visibility = Visibility.Visible;
            dimsSeperator.Visibility = Visibility.Visible;

            // All segment timing goes back to zero, and the trimming pairs are cleared so the next
            // recording starts a fresh timeline.
            timer.Reset();
            waitTimer.Reset();
            recordingTimer.Stop();
            trimmingTimeStamps.Clear();
            recordingSeconds = new TimeSpan(0, 0, 0, 0);
            firstTime = new TimeSpan(0, 0, 0, 0);
            secondTime = new TimeSpan(0, 0, 0, 0);
            SetRecordingIcon();
            dimsSeperator2.Visibility = Visibility.Visible;


            // Recording type 0 shows the quality and scale controls, with outputRes following the
            // scale check box. Any other type hides them. Both cases leave the controls enabled,
            // clickable and fully opaque.
            if (recordingType.SelectedIndex == 0)
            {
                recordingQuality.Visibility = Visibility.Visible;
                checkScaleOutPut.Visibility = Visibility.Visible;
                outputRes.Visibility = Visibility.Visible;
                recordingQuality.IsHitTestVisible = true;
                checkScaleOutPut.IsHitTestVisible = true;
                outputRes.IsHitTestVisible = true;
                recordingQuality.IsEnabled = true;
                checkScaleOutPut.IsEnabled = true;
                outputRes.IsEnabled = true;
                recordingQuality.Opacity = 1d;
                checkScaleOutPut.Opacity = 1d;
                outputRes.Opacity = 1d;
                if (checkScaleOutPut.IsChecked.Value)
                {
                    outputRes.Visibility = Visibility.Visible;
                }
                else
                {
                    outputRes.Visibility = Visibility.Collapsed;
                }
                scaleOutputText.Visibility = Visibility.Visible;
                recordingQualityText.Visibility = Visibility.Visible;
            }
            else
            {
                recordingQuality.Visibility = Visibility.Collapsed;
                checkScaleOutPut.Visibility = Visibility.Collapsed;
                outputRes.Visibility = Visibility.Collapsed;
                scaleOutputText.Visibility = Visibility.Collapsed;
                recordingQualityText.Visibility = Visibility.Collapsed;
                recordingQuality.IsHitTestVisible = true;
                checkScaleOutPut.IsHitTestVisible = true;
                outputRes.IsHitTestVisible = true;
                recordingQuality.IsEnabled = true;
                checkScaleOutPut.IsEnabled = true;
                outputRes.IsEnabled = true;
                recordingQuality.Opacity = 1d;
                checkScaleOutPut.Opacity = 1d;
                outputRes.Opacity = 1d;

            }
            boxDims.Opacity = 1;
            // The quality selector and its label end up collapsed for every recording type.
            recordingQuality.Visibility = Visibility.Collapsed;
            recordingQualityText.Visibility = Visibility.Collapsed;

            

        }

    }
}
