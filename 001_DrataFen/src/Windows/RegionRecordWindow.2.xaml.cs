/*
 * Lets the user pick a screen region for recording and then place annotations over it. A press
 * records one corner (setP1) and a later press the opposite one (setP2). Those corners are
 * normalized into Cut_tl and Cut_br, and UpdatePreview lays out the rectangle, its hit area, the
 * size readout and the resize handles from them. The width and height boxes feed typed pixel sizes
 * back into Cut_br, divided by scalingFactor. After selection, presses place shapes from
 * ShapeProvider or ArrowShapeProvider onto cvsMain, while updateBtnRevert and SetEraser keep the
 * undo, reset and eraser buttons in step with cvsMain's children. State gates most handlers, and
 * Revert either closes the window or returns everything to Ready.
 */
using DrataFen.Capture;
using DrataFen.Config;
using DrataFen.Drawings;
using DrataFen.Enums;
using DrataFen.Helpers;
using DrataFen.Windows.Controls;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using Image = System.Windows.Controls.Image;
using Keyboard = System.Windows.Input.Keyboard;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using RadioButton = System.Windows.Controls.RadioButton;
using Rectangle = System.Windows.Shapes.Rectangle;
using Screen = System.Windows.Forms.Screen;
using TextBox = System.Windows.Controls.TextBox;
using DataObject = System.Windows.DataObject;
using MenuItem = System.Windows.Controls.MenuItem;
using Label = System.Windows.Controls.Label;
using ComboBox = System.Windows.Controls.ComboBox;
using RadBusyIndicator = Telerik.Windows.Controls.RadBusyIndicator;
using Size = System.Windows.Size;
using Orientation = System.Windows.Controls.Orientation;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using System.Windows.Forms;
using SysColor = System.Drawing.Color;
using System.Windows.Media.Effects;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System.IO.MemoryMappedFiles;
using static DrataFen.Capture.RegionCapture;
using System.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Shapes;
using Clipboard = System.Windows.Clipboard;
using System.Timers;
using Path = System.IO.Path;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using System.Windows.Markup;
using static MahApps.Metro.Controls.NumericUpDown;

namespace DrataFen.Windows
{
    /// <summary>
    /// Interaction logic for RegionRecordWindow.xaml
    /// </summary>
    public partial class RegionRecordWindow : Window, IDisposable
    {
        /// <summary>
        /// Changing the output type is ignored once recording is running, paused or finished. Index
        /// 0 selects MP4 and shows the video options; any other index selects GIF and hides them.
        /// Any exception raised while switching is caught and dropped, leaving the controls in
        /// whatever state they had reached.
        /// </summary>
        private void RecordingType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            try
            {
                if(this.State != RegionRecordState.Recorded && this.State != RegionRecordState.Recording && this.State != RegionRecordState.Paused)
                {
                    SetRecordingIcon();
                    if (recordingType.SelectedIndex == 0)
                    {
                        AppConfig.output_type = OutputType.MP4;
                        btnCopy.Visibility = Visibility.Collapsed;
                        additionalOptions.Visibility = Visibility.Visible;
                        recordingQuality.Visibility = Visibility.Visible;
                        checkScaleOutPut.Visibility = Visibility.Visible;
                        // The output resolution picker is shown only when scaleRecording is set,
                        // even though the scale checkbox itself is always shown for MP4.
                        outputRes.Visibility = scaleRecording ? Visibility.Visible : Visibility.Collapsed;
                        scaleOutputText.Visibility = Visibility.Visible;
                        recordingQualityText.Visibility = Visibility.Visible;
                        // Replace swaps every occurrence of the extension text in the name, so
                        // "clip.gif" becomes "clip.mp4"; the GIF branch does the reverse.
                        filename = filename.Replace(".gif", ".mp4");
                        checkRecordAudio.Visibility = Visibility.Visible;
                        btnWithAudio.Visibility = Visibility.Visible;

                    }
                    else
                    {
                        AppConfig.output_type = OutputType.Gif;
                        additionalOptions.Visibility = Visibility.Collapsed;
                        btnCopy.Visibility = Visibility.Collapsed;
                        filename = filename.Replace(".mp4", ".gif");
                        recordingQuality.Visibility = Visibility.Collapsed;
                        checkScaleOutPut.Visibility = Visibility.Collapsed;
                        outputRes.Visibility = Visibility.Collapsed;
                        scaleOutputText.Visibility = Visibility.Collapsed;
                        recordingQualityText.Visibility = Visibility.Collapsed;
                        checkRecordAudio.Visibility = Visibility.Collapsed;
                        btnWithAudio.Visibility = Visibility.Collapsed;
                    }

                    // These two lines run after either branch, so the quality controls end up
                    // collapsed whichever type is chosen.
                    recordingQuality.Visibility = Visibility.Collapsed;
                    recordingQualityText.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {

            }
        }

        private void RegionRecordWindow_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Elapsed recording time, advanced by exactly one second on each Elapsed tick of the
        /// recording timer and shown in recordTimerDuration.
        /// </summary>
        private TimeSpan RecordingTimer { get; set; }
        /// <summary>
        /// Starts moving or resizing the selection according to the cursor shape already shown over
        /// it. It acts only before recording begins and only when resize buttons are enabled. The
        /// mouse point is converted to screen coordinates so it can be compared with Cut_tl.
        /// </summary>
        private void Rect_MouseLeftButtonDown(object s, MouseButtonEventArgs e)
        {
            if(this.State != RegionRecordState.Recording && this.State != RegionRecordState.Paused && this.State != RegionRecordState.Recorded && showResizeButtons)
            {
                var p = PointToScreenCorrected(Mouse.GetPosition(this));
                if (this.Cursor == Cursors.SizeAll)
                {
                    DragStart(s, e, DragMode.Move, RegionCapture.LimitDrag.None);
                }
                else if (this.Cursor == Cursors.SizeNS)
                {
                    // With a vertical resize cursor, a press within 20 units of the top edge drags
                    // the top, otherwise the bottom. For example, with Cut_tl.Y at 100, a press at
                    // 115 moves the top, and a press at 130 moves the bottom. In both cases the
                    // drag is limited to vertical change.
                    if (CloseEnoughForMe(Cut_tl.Y, p.Y,20))
                    {
                        DragStart(s, e, DragMode.ResizeTR, RegionCapture.LimitDrag.TopBottom);
                    }
                    else
                    {
                        DragStart(s, e, DragMode.ResizeBR, RegionCapture.LimitDrag.TopBottom);
                    }
                }
                else if (this.Cursor == Cursors.SizeWE)
                {

                    // With a horizontal resize cursor, a press within 20 units of the left edge
                    // drags the left side through ResizeTL; anything farther drags the right side.
                    // In both cases the drag is limited to horizontal change.
                    if (CloseEnoughForMe(Cut_tl.X, p.X, 20))
                    {
                        DragStart(s, e, DragMode.ResizeTL, RegionCapture.LimitDrag.LeftRight);
                    }
                    else
                    {
                        DragStart(s, e, DragMode.ResizeBR, RegionCapture.LimitDrag.LeftRight);
                    }
                }
               
            }
            
        }

        /// <summary>
        /// The comparison is inclusive: 100 and 120 with a tolerance of 20 count as close, 100 and
        /// 121 do not.
        /// </summary>
        private static bool CloseEnoughForMe(double value1, double value2, double acceptableDifference)
        {
            return Math.Abs(value1 - value2) <= acceptableDifference;
        }

        private void RegionRecordWindow_Deactivated(object sender, EventArgs e)
        {
        }

        private void f(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs on a System.Timers thread, so the label update is posted to the UI dispatcher;
        /// RecordingTimer itself is advanced on the timer thread before the post.
        /// </summary>
        private void RecordingTimer_Elapsed1(object sender, System.Timers.ElapsedEventArgs e)
        {
            RecordingTimer += TimeSpan.FromSeconds(1);
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Shows hours, minutes and seconds: after 75 ticks the text reads 00:01:15.
                recordTimerDuration.Text = string.Format("{0:hh\\:mm\\:ss}", RecordingTimer);
            }));
        }

        /// <summary>
        /// Point is a struct, so these properties return copies; the text box handlers change
        /// single coordinates through the backing field Cut_br_ instead.
        /// </summary>
        public Point Cut_tl { get { return Cut_tl_; } protected set { Cut_tl_ = value; } }
        public Point Cut_br { get { return Cut_br_; } protected set { Cut_br_ = value; } }
        public RegionRecordState State { get; protected set; }

        /// <summary>
        /// Shows wall-clock time since this call, refreshed every 50 ms by a DispatcherTimer on the
        /// UI thread. Each call builds a new timer and stores it in t, which StopTimer then stops,
        /// so StopTimer needs a prior StartTimer call.
        /// </summary>
        public void StartTimer()
        {
            RecordTimer.Visibility = Visibility.Visible;
            t = new DispatcherTimer();
            t.Interval = TimeSpan.FromMilliseconds(50);
            t.IsEnabled = true;
            t.Tick += t_Tick;
            start = DateTime.Now;
            t.Start();
        }

        public void StopTimer()
        {
            RecordTimer.Visibility = Visibility.Visible;
            t.Stop();
        }

        private void t_Tick(object sender, EventArgs e)
        {
            // TimeSpan's default text includes the fraction, e.g. 3.15 seconds displays as
            // 00:00:03.1500000.
            this.RecordTimer.Text = Convert.ToString(DateTime.Now - start);
        }
        /// <summary>
        /// Stores the first corner of a new selection in screen coordinates; setP2 pairs it with
        /// the opposite corner.
        /// </summary>
        private void setP1()
        {
            p1 = PointToScreenCorrected(Mouse.GetPosition(this));
        }
        private void setP2()
        {
            p2 = PointToScreenCorrected(Mouse.GetPosition(this));
            // Min and Max normalize the corners for any drag direction: p1 (300,50) and p2
            // (100,200) give a top-left of (100,50) and a bottom-right of (300,200).
            Cut_tl = new Point(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y));
            Cut_br = new Point(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
            UpdatePreview();
        }

        /// <summary>
        /// Positions every overlay from Cut_tl and Cut_br. fromRevert keeps the size readout
        /// hidden. unasign detaches the dimension box handlers while their text is rewritten.
        /// fullScreenInit places the readout relative to the primary screen instead of the
        /// selection.
        /// </summary>
        private void UpdatePreview(bool fromRevert = false, bool unasign = false , bool fullScreenInit = false , bool screenInit = false)
        {
            rect.Width = Math.Abs(Cut_br.X - Cut_tl.X);
            rect.Height = Math.Abs(Cut_br.Y - Cut_tl.Y);
            // The hit area extends 20 units past every side of the visible rectangle: a 200x100
            // selection gets a 240x140 clickableRect placed at (Cut_tl.X - 20, Cut_tl.Y - 20),
            // leaving room to grab the edges.
            clickableRect.Width = rect.Width + 40;
            clickableRect.Height = rect.Height + 40;

            countDownText.Width = rect.Width;
            countDownText.Height = rect.Height;
            Canvas.SetLeft(countDownText, Cut_tl.X);
            Canvas.SetTop(countDownText, Cut_tl.Y);

            Canvas.SetLeft(RadBusyIndicator, Cut_tl.X);
            Canvas.SetTop(RadBusyIndicator, Cut_tl.Y);

            Canvas.SetLeft(clickableRect, Cut_tl.X-20);
            Canvas.SetTop(clickableRect, Cut_tl.Y-20);
            RadBusyIndicator.Visibility = Visibility.Visible;

            clickableRect.Visibility = System.Windows.Visibility.Visible;
            // The readout is hidden before it moves and shown again at the end unless the call
            // comes from Revert.
            boxDims.Visibility = System.Windows.Visibility.Hidden;
            if (fullScreenInit)
            {
                var sbound = RectangleHelpers.GetPrimaryScreenBounds0Based();
                // The screen bounds are divided by scalingFactor to get window units: an X of 1920
                // at scale 1.5 becomes 1280.
                Point scalingOnStart = new Point((double)sbound.X / (double)scalingFactor, (double)sbound.Y / (double)scalingFactor);
                Canvas.SetLeft(boxDims, Math.Min(scalingOnStart.X, Width) + 10);
                // The top is clamped between 5 and Height - 85, then shifted down 10.
                Canvas.SetTop(boxDims, Math.Max(Math.Min(scalingOnStart.Y - 50, Height - 50 - 35), 5) + 10);
            }
            else if (!regionRecord)
            {
                Canvas.SetLeft(boxDims, Math.Min(Cut_tl.X, Width) + 10);
                Canvas.SetTop(boxDims, Cut_tl.Y + 10);
            }else
            {
                // In region mode the readout sits just above the selection. Its left edge is
                // pulled in so it fits the window, and its top is clamped between 5 and Height -
                // ActualHeight - 35. For example, Cut_tl.Y 20 with a 30-high readout gives 20 - 30
                // - 5 = -15, which is raised to 5.
                Canvas.SetLeft(boxDims, Math.Min(Cut_tl.X, Width - boxDims.ActualWidth));
                Canvas.SetTop(boxDims, Math.Max(Math.Min(Cut_tl.Y - boxDims.ActualHeight - 5, Height - boxDims.ActualHeight - 35), 5)); 
            }
            if (!fromRevert)
            {
                boxDims.Visibility = Visibility.Visible;
            }

            // Without detaching, writing xDim and yDim while the user types in one of them would
            // run its handler again and move Cut_br a second time.
            if (unasign)
            {
                yDim.TextChanged -= yDim_TextChanged;
                xDim.TextChanged -= xDim_TextChanged;
            }
            // The readout shows physical pixels: a 200-unit width at scale 1.5 displays 300, and
            // Math.Round drops any fraction.
            xDim.Text = Math.Round((rect.Width * scalingFactor),0).ToString();
            yDim.Text = Math.Round((rect.Height * scalingFactor),0).ToString();
            if (unasign)
            {
                yDim.TextChanged += yDim_TextChanged;
                xDim.TextChanged += xDim_TextChanged;
            }
            // Handles are positioned and shown only in the Selected state with resize buttons
            // enabled; this method never hides them, and Revert collapses them.
            if (State == RegionRecordState.Selected && showResizeButtons)
            {
                Canvas.SetLeft(resizeBL, Cut_tl.X);
                Canvas.SetTop(resizeBL, Cut_br.Y);
                Canvas.SetLeft(resizeBR, Cut_br.X);
                Canvas.SetTop(resizeBR, Cut_br.Y);
                Canvas.SetLeft(resizeTL, Cut_tl.X);
                Canvas.SetTop(resizeTL, Cut_tl.Y);
                Canvas.SetLeft(resizeTR, Cut_br.X);
                Canvas.SetTop(resizeTR, Cut_tl.Y);
                resizeBL.Visibility = Visibility.Visible;
                resizeTL.Visibility = Visibility.Visible;
                resizeBR.Visibility = Visibility.Visible;
                resizeTR.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reacts only to typing in the focused box, so programmatic text changes do not resize the
        /// selection.
        /// </summary>
        private void yDim_TextChanged(object sender, TextChangedEventArgs e)
        {
            var sender_ = sender as TextBox;
            if (sender_.IsKeyboardFocusWithin && sender_.IsKeyboardFocused)
            {
                string te = "";
                if (String.IsNullOrEmpty(sender_.Text))
                {
                    return;
                }

                te = sender_.Text;

                // Non-numeric or out-of-range text leaves the selection as it is. The value is
                // divided back to window units: 300 typed at scale 1.5 gives 200.
                if (!int.TryParse(te, out int typed))
                {
                    return;
                }
                var val = (typed / scalingFactor);
                // Only the bottom edge moves and the top stays fixed. Adding or subtracting the
                // absolute difference sets the height to val: height 200 and val 250 give a delta
                // of 50 added to Cut_br.Y.
                var delta = Math.Abs(rect.Height - val);
                if (val > rect.Height)
                {
                    Cut_br_.Y += delta;
                }
                else
                {
                    Cut_br_.Y -= delta;
                }

                // unasign is true because UpdatePreview rewrites this same focused box, which
                // would otherwise call this handler again.
                UpdatePreview(false, true);
                UpdateBoxes();
            }
        }

        /// <summary>
        /// Mirrors the height handler for width: the typed pixel count is divided by scalingFactor
        /// and only the right edge (Cut_br_.X) moves.
        /// </summary>
        private void xDim_TextChanged(object sender, TextChangedEventArgs e)
        {
            var sender_ = sender as TextBox;
            if (sender_.IsKeyboardFocusWithin && sender_.IsKeyboardFocused)
            {
                string te = "";
                if (String.IsNullOrEmpty(sender_.Text))
                {
                    return;
                }

                te = sender_.Text;

                if (!int.TryParse(te, out int typed))
                {
                    return;
                }
                var val = (typed / scalingFactor);
                var delta = Math.Abs(rect.Width - val);
                if (val > rect.Width)
                {
                    Cut_br_.X += delta;
                }
                else
                {
                    Cut_br_.X -= delta;
                }
                UpdatePreview(false, true);
                UpdateBoxes();
            }
        }

        /// <summary>
        /// Stops any active recording first. If AppConfig.cap_back_close is set and not overridden,
        /// the window simply closes. Otherwise it returns to Ready: it hides the overlays and
        /// restores the record button, zeroes the timing spans and the trim list, clears both
        /// corners, and replaces the recorder, stopwatches and recording timer with fresh ones.
        /// </summary>
        private void Revert(bool overrideClose = false)
        {

            Mouse.OverrideCursor = null;
            sr?.StopRecording();
            if (AppConfig.cap_back_close && !overrideClose)
            {
                this.State = RegionRecordState.Ready;
                Mouse.OverrideCursor = null;
                this.Close();
            }
            else
            {
                this.State = RegionRecordState.Ready;

                clickableRect.Visibility = System.Windows.Visibility.Collapsed;
                RadBusyIndicator.Visibility = System.Windows.Visibility.Collapsed;
                boxEdit.Visibility = System.Windows.Visibility.Collapsed;
                Mouse.OverrideCursor = Cursors.Cross;
                boxDims.Visibility = System.Windows.Visibility.Collapsed;
                boxSave.Visibility = System.Windows.Visibility.Collapsed;
                // Restores the non-transparent background so the screen is dimmed again while a
                // new region is chosen.
                this.Background = notTransparent;
                lastCapture = null;
                btnRecord.Visibility = System.Windows.Visibility.Visible;
                btnEditRecordHotKey.Visibility = System.Windows.Visibility.Visible;
                btnEditRecordHotKey.Visibility = System.Windows.Visibility.Visible;
                btnRecordSeperator.Visibility = System.Windows.Visibility.Visible;
                btnRecord.Foreground = Brushes.White;
                btnStop.Visibility = System.Windows.Visibility.Collapsed;
                btnEditStopRecordHotKey.Visibility = System.Windows.Visibility.Collapsed;
                btnRecord.IsEnabled = true;
                btnRecord.IsHitTestVisible = true;
                btnPause.Visibility = System.Windows.Visibility.Collapsed;
                btnRecord.Content = "\uF111";
                recordTimerDuration.Visibility = System.Windows.Visibility.Collapsed;
                RecordTimer.Visibility = System.Windows.Visibility.Collapsed;
                recordingSeconds = new TimeSpan(0, 0, 0, 0);
                waitingSeconds = new TimeSpan(0, 0, 0, 0);
                firstTime = new TimeSpan(0, 0, 0, 0);
                secondTime = new TimeSpan(0, 0, 0, 0);
                trimmingTimeStamps = new List<Tuple<TimeSpan, TimeSpan>>();
                Cut_tl = new Point();
                Cut_br = new Point();
                resizeBL.Visibility = Visibility.Collapsed;
                resizeTL.Visibility = Visibility.Collapsed;
                resizeBR.Visibility = Visibility.Collapsed;
                resizeTR.Visibility = Visibility.Collapsed;
                // The recorder is disposed and set to null here, so the next recording must create
                // a new one.
                sr?.StopRecording();
                sr?.Dispose();
                sr = null;
                timer = new Stopwatch();
                waitTimer = new Stopwatch();
                recordingTimer = new System.Timers.Timer();
                // The fresh timer gets its own Elapsed handler; the old timer object is replaced
                // rather than reused.
                recordingTimer.Elapsed += RecordingTimer_Elapsed1;
                Topmost = true;
                this.Focus();
                // With both corners zeroed, this shrinks the preview to 0x0, and fromRevert keeps
                // the size readout hidden.
                UpdatePreview(true);
            }
        }

        /// <summary>
        /// The first press in Ready fixes one corner and advances the state. It also moves this
        /// handler from the tunnelling preview event to the bubbling one, so later presses reach
        /// child shapes first and any press they handle is skipped here.
        /// </summary>
        private void RC_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                if (this.State == RegionRecordState.Ready)
                {
                    e.Handled = true;
                    setP1();
                    // Relies on Intermediate coming right after Ready in the enum order.
                    State += 1;
                    this.PreviewMouseLeftButtonDown -= RC_MouseLeftDown;
                    this.MouseLeftButtonDown += RC_MouseLeftDown;
                }
                else if (!(State != RegionRecordState.Selecting && State != RegionRecordState.Recorded && State != RegionRecordState.Recording && State != RegionRecordState.Paused) || State == RegionRecordState.Selected)
                {
                    if (CheckIfAllowedPlacement())
                    {
                        LMBPlace(e);
                    }
                    else
                    {
                        e.Handled = true;
                    }
                }
            }
        }
        
        

        /// <summary>
        /// Hides the delete button on every wrapped shape and the action bar on every arrow that
        /// shows tools. Only the clicked shape's tools are then shown again, unless that shape has
        /// hideTools set.
        /// </summary>
        private void Sw_ShapeClicked(object sender, EventArgs e)
        {
            foreach (var item in cvsMain.Children)
            {

                if (item is ShapeWrapper)
                {
                    var shape = item as ShapeWrapper;
                    shape.disposeButton.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (item is ArrowShape)
                {
                    var arrow = item as ArrowShape;
                    if (!arrow.hideTools)
                    {
                        arrow.ArrowActions.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }

            if (sender is ShapeWrapper && !(sender as ShapeWrapper).hideTools)
            {
                (sender as ShapeWrapper).disposeButton.Visibility = System.Windows.Visibility.Visible;
            }
            else if (sender is ArrowShape)
            {
                if (!(sender as ArrowShape).hideTools)
                {
                    (sender as ArrowShape).ArrowActions.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// After removal, if any remaining wrapped shape is a step shape, the step numbering is
        /// refreshed and the step options stay visible; otherwise the step options are hidden.
        /// </summary>
        private void Sw_Deleted(object sender, EventArgs e)
        {
            int index = 0;
            var sw = sender as ShapeWrapper;
            cvsMain.Children.Remove(sw);
            updateBtnRevert();
            foreach (var item in cvsMain.Children)
            {
                if (item is ShapeWrapper)
                {
                    index = index + 1;
                    var sw_ = item as ShapeWrapper;
                    if (sw_.Shape is StepDrawingShape)
                    {
                        UpdateFixStepsButton();
                        return;
                    }
                }
                else if (item is ArrowShape || item is FreehandShape)
                {
                    index = index + 1;

                }
            }
            stepOptions.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Removes the topmost annotation. Reading Count - 1 assumes cvsMain has children, which
        /// callers ensure through updateBtnRevert disabling the button. Undoing a step shape lowers
        /// nextStep by one, so the next placed step reuses that number.
        /// </summary>
        private void BtnUndoAll_Click(object sender, RoutedEventArgs e)
        {
            var lastShape = cvsMain.Children[cvsMain.Children.Count - 1];
            if (lastShape is ShapeWrapper)
            {
                var fLastShape = cvsMain.Children[cvsMain.Children.Count - 1] as ShapeWrapper;
                if (fLastShape.Shape is StepDrawingShape)
                {
                    nextStep -= 1;
                }
                cvsMain.Children.RemoveAt(cvsMain.Children.Count - 1);
                updateBtnRevert();
            }
            else if (lastShape is ArrowShape)
            {
                cvsMain.Children.RemoveAt(cvsMain.Children.Count - 1);
                updateBtnRevert();
            }
            else if (lastShape is FreehandShape)
            {
                // For freehand, the element one below the top is removed, matching
                // updateBtnRevert(true), which looks at Count - 2 when brushing, or at the layer
                // itself when it is the only child.
                cvsMain.Children.RemoveAt(Math.Max(cvsMain.Children.Count - 2, 0));
                updateBtnRevert(true);
            }

        }

        /// <summary>
        /// Ends the drag that LMBPlace began when the button is released. A text-with-arrow shape
        /// finishes its line, while other shapes and arrows finish their resize drag. The reference
        /// is then cleared so later mouse moves no longer reach it.
        /// </summary>
        public void LMBPlaceFinish(RoutedEventArgs e)
        {
            if (!e.Handled && Placed is not null)
            {
                e.Handled = true;
                if (Placed.Shape is TextDrawingWithArrowShape)
                {
                    Placed.DrawLineStop(null, e as MouseButtonEventArgs);
                }
                else
                {
                    Placed.DragStop(null, e as MouseButtonEventArgs);
                }

                Placed = null;
            }
            else if (!e.Handled && PlacedArrowShape is not null)
            {
                e.Handled = true;
                PlacedArrowShape.DragStop(null, e as MouseButtonEventArgs);
                PlacedArrowShape = null;
            }

            // The freehand tool counts as active only when its foreground is the very same brush
            // instance as highlightBrush.
            if (btnFreeHand.Foreground == highlightBrush)
            {
                updateBtnRevert(true);
            }
            else
            {
                updateBtnRevert();
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Undoes one annotation at a time until updateBtnRevert disables btnReset, then drops the
        /// active shape provider.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            while (btnReset.IsEnabled)
            {
                BtnUndoAll_Click(null, null);
            }
            CleanShapeProv();
            Mouse.OverrideCursor = null;
        }

        private void PlaceMoveMouse(MouseEventArgs e)
        {
            Placed?.MouseMV(null, e, true);
        }

        /// <summary>
        /// Enables undo and reset when the examined child is an annotation. With fromBrush and more
        /// than one child, the examined child is the one below the top, matching BtnUndoAll_Click's
        /// freehand branch. A freehand layer counts only if it holds strokes.
        /// </summary>
        void updateBtnRevert(bool fromBrush = false)
        {

            if (cvsMain.Children.Count != 0)
            {
                var fLastShape = cvsMain.Children[cvsMain.Children.Count - 1];
                if (fromBrush)
                {
                    if (cvsMain.Children.Count == 1)
                    {
                        fLastShape = cvsMain.Children[cvsMain.Children.Count - 1];
                    }
                    else
                    {
                        fLastShape = cvsMain.Children[cvsMain.Children.Count - 2];
                    }
                }


                if ((fLastShape is ShapeWrapper || fLastShape is ArrowShape || fLastShape is FreehandShape))
                {
                    if (fLastShape is FreehandShape)
                    {
                        var freehand = fLastShape as FreehandShape;
                        if (freehand.drawingCanvas.Strokes.Count != 0)
                        {
                            btnUndoAll.IsEnabled = true;
                            btnUndoAll.Opacity = 1;
                            btnReset.IsEnabled = true;
                            btnReset.Opacity = 1;
                        }
                        else
                        {
                            // An empty freehand layer that is the only child disables both
                            // buttons. Otherwise they are enabled only when the element below is a
                            // freehand layer with strokes, and in any other case they keep their
                            // current state.
                            if (cvsMain.Children.Count == 1)
                            {
                                btnUndoAll.IsEnabled = false;
                                btnUndoAll.Opacity = 0.5;
                                btnReset.IsEnabled = false;
                                btnReset.Opacity = 0.5;
                            }
                            else
                            {
                                if (cvsMain.Children[cvsMain.Children.Count - 2] is FreehandShape && (cvsMain.Children[cvsMain.Children.Count - 2] as FreehandShape).drawingCanvas.Strokes.Count != 0)
                                {
                                    btnUndoAll.IsEnabled = true;
                                    btnUndoAll.Opacity = 1;
                                    btnReset.IsEnabled = true;
                                    btnReset.Opacity = 1;
                                }
                            }

                        }
                    }
                    else
                    {
                        btnUndoAll.IsEnabled = true;
                        btnUndoAll.Opacity = 1;
                        btnReset.IsEnabled = true;
                        btnReset.Opacity = 1;
                    }
                }
                else
                {
                    btnUndoAll.IsEnabled = false;
                    btnUndoAll.Opacity = 0.5;
                    btnReset.IsEnabled = false;
                    btnReset.Opacity = 0.5;
                }
            }
            else
            {
                btnUndoAll.IsEnabled = false;
                btnUndoAll.Opacity = 0.5;
                btnReset.IsEnabled = false;
                btnReset.Opacity = 0.5;
            }

            // Runs after every button refresh so the eraser button follows the current set of
            // strokes.
            SetEraser();


        }

        void SetEraser()
        {
            // Despite the variable name, this counts the freehand layers that hold at least one
            // stroke.
            var EmptyHandWrittings = (from x in cvsMain.Children.OfType<FreehandShape>()
                                      where x.drawingCanvas.Strokes.Any()
                                      select x).Count();
            // With no strokes anywhere the eraser is hidden. If the eraser was active, its colour
            // is reset to match btnSave, and during recording the hit area is collapsed as well.
            if (EmptyHandWrittings == 0)
            {
                btnDeleteFreeHand.Visibility = System.Windows.Visibility.Collapsed;
                if (btnDeleteFreeHand.Foreground == highlightBrush)
                {
                    btnDeleteFreeHand.Foreground = btnSave.Foreground;
                    if (State == RegionRecordState.Recording)
                    {
                        clickableRect.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a text annotation below a wrapped shape, or below the right end of an arrow. The
        /// shape's rectangle is in physical pixels and is divided by scalingFactor: r at (300,150)
        /// with scale 1.5 anchors at (200,100).
        /// </summary>
        private void Sw_AddTextboxBelow(object sender, EventArgs e)
        {
            var shapeWrapper = sender as ShapeWrapper;
            var arrowShape = sender as ArrowShape;
            System.Drawing.Rectangle r = new System.Drawing.Rectangle();
            if (shapeWrapper != null)
            {
                r = shapeWrapper.GetShapeRect();
            }
            else
            {
                r = arrowShape.GetShapeRect();
            }
            Point transformP = new Point(r.X, r.Y);
            transformP.X = transformP.X / scalingFactor;
            transformP.Y = transformP.Y / scalingFactor;
            if (arrowShape != null)
            {
                // Arrows anchor at the top-right corner of their bounding rectangle rather than
                // the top-left.
                transformP = new Point(r.X + r.Width, r.Y);
                transformP.X = transformP.X / scalingFactor;
                transformP.Y = transformP.Y / scalingFactor;
            }
            // The font is the first family whose name equals AppConfig.defaultFontName;
            // FirstOrDefault passes null when none matches.
            var sw = new ShapeWrapper(baseImage, new System.Drawing.Point((int)transformP.X, (int)transformP.Y), AnnotateUtil.genTextDrawingShape("aaa", FontFamilies.Where(x => x.Name == AppConfig.defaultFontName).FirstOrDefault()), false, null, false, bigX, differentScalingFactors, scalingFactor, false);
            sw.Update(false);
            if (shapeWrapper != null)
            {
                if ((shapeWrapper.Shape as DrawingShape) is StepDrawingShape)
                {
                    if (scalingFactor == 1)
                    {
                        sw.Update(new System.Drawing.Point((int)transformP.X - 5, (int)transformP.Y + r.Height + 5), false);
                    }
                    else
                    {
                        // r.Height is in physical pixels, so it is divided by scalingFactor like
                        // the position.
                        sw.Update(new System.Drawing.Point((int)transformP.X - 5, (int)transformP.Y + ((int)((r.Height / scalingFactor))) + 5), false);
                    }
                }
                else
                {
                    // Non-step shapes put the text 3 units right and 7 below their bottom edge;
                    // step shapes use 5 left and 5 below.
                    sw.Update(new System.Drawing.Point((int)transformP.X + 3, (int)transformP.Y + ((int)((r.Height / scalingFactor))) + 7), false);
                }
            }
            else if (arrowShape != null)
            {
                if (scalingFactor == 1)
                {
                    // At scale 1 the arrow's text sits 18 units left of its end and 10 below; at
                    // other scales no horizontal shift is applied.
                    sw.Update(new System.Drawing.Point((int)transformP.X - 18, (int)transformP.Y + r.Height + 10), false);
                }
                else
                {
                    sw.Update(new System.Drawing.Point((int)transformP.X, (int)transformP.Y + ((int)((r.Height / scalingFactor))) + 10), false);
                }
            }

            if (sw != null)
            {
                cvsMain.Children.Add(sw);
                sw.InvokeClick();
            }

            if (sw != null)
            {
                // Events are wired after the shape is added and clicked, so the initial
                // InvokeClick does not reach Sw_ShapeClicked through this subscription.
                sw.Deleted += Sw_Deleted;
                sw.ShapeClicked += Sw_ShapeClicked;
            }
        }

        /// <summary>
        /// When the press is unhandled or force is set, it creates an annotation from
        /// ShapeProvider, or from ArrowShapeProvider when there is none. The new shape joins
        /// cvsMain and starts a drag from the press point, which LMBPlaceFinish ends on release. A
        /// handled press instead starts moving the selection.
        /// </summary>
        public void LMBPlace(RoutedEventArgs e, bool force = false)
        {
            // The non-short-circuit | lets force override an already-handled event.
            if (!e.Handled | force)
            {
                if (ShapeProvider is not null)
                {
                    e.Handled = true;

                    var sw = ShapeProvider();
                    if (sw is not null)
                    {

                        if (sw.Shape is TextDrawingWithArrowShape)
                        {
                            sw.disposeButton.Visibility = Visibility.Collapsed;
                        }

                        cvsMain.Children.Add(sw);
                        sw.AddTextboxBelow += Sw_AddTextboxBelow;

                        sw.InvokeClick();
                    }
                    // Text-with-arrow shapes start drawing their line from the press point.
                    if (sw.Shape is TextDrawingWithArrowShape)
                    {
                        Placed = sw;
                        sw.DrawLineStart(null, e as MouseButtonEventArgs);
                    }
                    // A resizable shape is sized by dragging its bottom-right corner from the
                    // press point. It becomes Placed even if the text-with-arrow branch already
                    // set it.
                    if (sw is not null && sw.Resizable)
                    {
                        Placed = sw;
                        sw.DragStart(null, e as MouseButtonEventArgs, ShapeWrapper.DragMode.ResizeBR, true);
                    }
                    if (sw is not null)
                    {
                        sw.Deleted += Sw_Deleted;
                        sw.ShapeClicked += Sw_ShapeClicked;
                        // Step shapes trigger a refresh of the step numbering controls as soon as
                        // they are placed.
                        if ((sw.Shape as DrawingShape) is StepDrawingShape)
                        {
                            UpdateFixStepsButton();
                        }
                    }
                }
                else if (ArrowShapeProvider is not null)
                {
                    var asw = ArrowShapeProvider();
                    if (asw is not null)
                    {

                        cvsMain.Children.Add(asw);
                    }
                    PlacedArrowShape = asw;
                    PlacedArrowShape.AddTextboxBelow += Sw_AddTextboxBelow;
                    PlacedArrowShape.InvokeClick();
                    // Arrows always start by dragging their end point, so the press fixes the
                    // start and the release fixes the end.
                    PlacedArrowShape.DragStart(null, e as MouseButtonEventArgs, (ArrowShape.DragMode.ResizeBR), true);
                    PlacedArrowShape.Deleted += ArrowShape_Deleted;
                    PlacedArrowShape.ShapeClicked += Sw_ShapeClicked;
                }
                else
                {
                    // With no provider set, the press is left unhandled so other handlers can use
                    // it.
                    return;
                }
            }
            else
            {
                DragStart(null, null, DragMode.Move, RegionCapture.LimitDrag.None);
            }

        }

        /// <summary>
        /// Removes the deleted arrow from cvsMain and refreshes the undo and reset buttons so they
        /// follow the remaining annotations.
        /// </summary>
        private void ArrowShape_Deleted(object? sender, EventArgs e)
        {
            int index = 0;
            var sw = sender as ArrowShape;
            cvsMain.Children.Remove(sw);
            updateBtnRevert();
            foreach (var item in cvsMain.Children)
            {
                if (item is ShapeWrapper || item is ArrowShape)
                {
                    index = index + 1;
                }
            }
            
        }
    }
}
