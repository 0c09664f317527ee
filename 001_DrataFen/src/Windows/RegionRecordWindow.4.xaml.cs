/*
 * Ends a recording session in the region recording window and handles the actions that close it.
 * Stopping swaps the recording toolbar for the post-recording layout and places the save toolbox.
 * It shows the Teams and Zalsavex sharing buttons only when their connection checks pass, logs the
 * segment for trimming and stops the recorder on a worker thread. Save, Save as, Share, Copy and
 * Teams send each act only in the Recorded state, which stopping sets, and store their outcome in
 * State before closing. PreClose releases the drawing, hook and recorder resources and clears the
 * App-level active-window flags.
 */
using Solvivia.SiliconCore.TeamsIntegration;
using Solvivia.SiliconCore.TeamsIntegration.Models;
using DrataFen.Config;
using DrataFen.Helpers;
using DrataFen.Native;
using DrataFen.Windows.Childwindows;
using DrataFen.Windows.Popups;
using MahApps.Metro.IconPacks;
using Microsoft.Graph;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace DrataFen.Windows
{
    /// <summary>
    /// Interaction logic for RegionRecordWindow.xaml
    /// </summary>
    public partial class RegionRecordWindow : Window, IDisposable
    {
        #region Stop Recording
        /// <summary>
        /// Calls StopRecording without awaiting it, since that method is async void; the click
        /// handler returns once StopRecording reaches its first await.
        /// </summary>
        private async void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            StopRecording();
        }

        /// <summary>
        /// Hides the drawing tools and shows the restart, revert and timer controls in every state.
        /// Only the Recording and Paused branches change State, and both leave it at Recorded, the
        /// only state the save, copy, share and Teams handlers accept. Being async void and public,
        /// callers cannot await it or see its exceptions.
        /// </summary>
        public async void StopRecording()
        {
            Mouse.OverrideCursor = null; // bug fix for recording not restarting
            toggleStack.Visibility = Visibility.Collapsed;
        
            // hide the pause recording hot key and make the hot key buttons clickable again
            btnPauseRecordingHotKey.Visibility = Visibility.Collapsed;
            // The hot-key edit buttons become clickable again here, so the bindings can be changed
            // once capture has stopped.
            btnEditRecordHotKey.IsHitTestVisible = true;
            btnEditStopRecordHotKey.IsHitTestVisible = true;
            btnPauseRecordingHotKey.IsHitTestVisible = true;
            btnShowHideToolsHotKey.IsHitTestVisible = true;

            // hide tools 
            boxDims.Visibility = Visibility.Collapsed;   
            btnReset.Visibility = Visibility.Collapsed;
            btnToggleTools.Visibility = Visibility.Collapsed;
            rect1.Visibility = Visibility.Collapsed;
            recordingType.Visibility = Visibility.Collapsed;
            dimsSeperator2.Visibility = Visibility.Collapsed;
            outputTypeText.Visibility = Visibility.Collapsed;
            btnUndoAll.Visibility = Visibility.Collapsed;
            rect2.Visibility = Visibility.Collapsed;
            btnStep.Visibility = Visibility.Collapsed;
            btnBox.Visibility = Visibility.Collapsed;
            btnArrow.Visibility = Visibility.Collapsed;
            rect3.Visibility = Visibility.Collapsed;
            btnFilledSquare.Visibility = Visibility.Collapsed;
            btnText.Visibility = Visibility.Collapsed;
            btnTextWithArrow.Visibility = Visibility.Collapsed;
            rect4.Visibility = Visibility.Collapsed;
            btnHighlight.Visibility = Visibility.Collapsed;
            btnPixelate.Visibility = Visibility.Collapsed;
            btnBlur.Visibility = Visibility.Collapsed;
            btnToggleTools.Visibility = Visibility.Collapsed;
            recttoggle.Visibility = Visibility.Collapsed;
            rect5.Visibility = Visibility.Collapsed;
            btnFreeHand.Visibility = Visibility.Collapsed;
            btnDeleteFreeHand.Visibility = Visibility.Collapsed;
            checkShowDrawingOptions.Visibility = Visibility.Collapsed;

            //show record timer duration
            btnRestart.Visibility = Visibility.Visible;
            btnRevert.Visibility = Visibility.Visible;
            recordTimerDuration.Visibility = Visibility.Visible;
            RecordTimer.Visibility = Visibility.Visible;

            // Live recording: the elapsed time is logged as a trimming segment before the recorder
            // is stopped.
            if (this.State == RegionRecordState.Recording)
            {
                this.rect.Stroke = Brushes.Green; //reverting color for recording border

                btnRecord.Visibility = Visibility.Collapsed;
                btnEditRecordHotKey.Visibility = Visibility.Collapsed;
                btnRecordSeperator.Visibility = Visibility.Collapsed;
                btnRecord.Foreground = Brushes.White;
                btnStop.Visibility = Visibility.Collapsed;
                btnEditStopRecordHotKey.Visibility = Visibility.Collapsed;
                btnRecord.IsEnabled = false;
                btnRecord.IsHitTestVisible = false;
                btnPause.Visibility = Visibility.Collapsed;
                boxSave.Visibility = Visibility.Hidden; //hiding save tools as to not overlap with elements below
                if (regionRecord)
                {
                    // The toolbox goes to the right of the dimensions box but is clamped 35 units
                    // inside the window's right edge, and kept at least 15 units from the top.
                    // Example: Cut_tl = (1800, 30), boxDims 200 wide, window 1920 wide, boxSave
                    // 300 wide gives left = min(2008, 1585) = 1585; top = max(min(-20, Height-85),
                    // 5) + 10 = 15.
                    Canvas.SetLeft(boxSave, Math.Min(Cut_tl.X + boxDims.ActualWidth + 8, this.Width - boxSave.ActualWidth - 35));
                    Canvas.SetTop(boxSave, Math.Max(Math.Min(Cut_tl.Y - 50, this.Height - 50 - 35), 5) + 10);
                }
                else if (fullScreenRecord)
                {
                    // This local Cut_tl hides the field. It comes from the primary screen's bounds
                    // divided by scalingFactor, turning pixels into window units. With bounds at
                    // (0, 0), left = 10 and top = max(min(-50, Height-85), 5) + 10 = 15.
                    var primaryMonitorBounds = RectangleHelpers.GetPrimaryScreenBounds0Based();
                    var Cut_tl = new Point(primaryMonitorBounds.X / scalingFactor, primaryMonitorBounds.Y / scalingFactor);
                    Canvas.SetLeft(boxSave, Math.Min(Cut_tl.X, this.Width) + 10);
                    Canvas.SetTop(boxSave, Math.Max(Math.Min(Cut_tl.Y - 50, this.Height - 50 - 35), 5) + 10);
                }
                else
                {
                    // Any other mode uses the stored corner offset by 10 units, with no clamping
                    // against the window height.
                    Canvas.SetLeft(boxSave, Math.Min(Cut_tl.X, this.Width) + 10);
                    Canvas.SetTop(boxSave, Cut_tl.Y + 10);
                }
                boxSave.Visibility = Visibility.Visible; //putting save tools back on canvas

                this.State = RegionRecordState.Recorded;
                // An authenticated Teams session with no internet is treated as signed out: the
                // flag and user are cleared and the main screen refreshes its Teams status, so the
                // Teams button stays hidden.
                if (App.TeamsClientApplication.Authenticated && Helpers.Helpers.CheckForInternetConnection())
                {
                    this.btnTeams.Visibility = Visibility.Visible;
                }
                else if (App.TeamsClientApplication.Authenticated)
                {
                    App.TeamsClientApplication.Authenticated = false;
                    App.TeamsUser = null;
                    App.MainScreen.SetTeamsStatus();
                }
                // The && chain short-circuits, so SetCanConnect is never called on a null
                // HttpHelper. If the connection check fails while ConnectedToZalsavex is set, the
                // helper is dropped, the main page status is refreshed and the four default
                // Zalsavex fields are blanked.
                if (App.HttpHelper != null && App.HttpHelper.SetCanConnect() && App.ConnectedToZalsavex && Helpers.Helpers.CheckForInternetConnection())
                {
                    this.btnCreateNewZalsavexNotification.Visibility = Visibility.Visible;
                    this.btnAddToExistingZalsavexNotification.Visibility = Visibility.Visible;
                }
                else if (App.ConnectedToZalsavex)
                {
                    App.HttpHelper = null;

                    App.MainPage.SetZalsavexStatus();

                    AppConfig.default_zalsavex_description = string.Empty;
                    AppConfig.default_zalsavex_category = string.Empty;
                    AppConfig.default_zalsavex_enviroment = string.Empty;
                    AppConfig.default_zalsavex_application = string.Empty;
                }

                // The segment runs from firstTime to firstTime plus the timer's elapsed time.
                // Example: firstTime 00:00:10 and Elapsed 00:00:25 add the pair (10 s, 35 s).
                // Elapsed is read before timer.Stop, so the pair matches the time shown.
                recordingSeconds = timer.Elapsed;
                secondTime = firstTime + recordingSeconds;
                trimmingTimeStamps.Add(new Tuple<TimeSpan, TimeSpan>(firstTime, secondTime));
                timer.Stop();
                waitTimer.Start();
                recordingTimer.Stop();

                // The recorder is stopped on a thread-pool thread so the UI stays responsive.
                // Execution resumes on the UI thread once the stop completes.
                await Task.Run(() => {
                    sr.StopRecording(); 
                });
            }
            else if (this.State == RegionRecordState.Paused)
            {
                // Paused: the layout matches the Recording branch, but no trimming segment is
                // added. When offline, HttpHelper and the Zalsavex defaults are left as they are.
                this.rect.Stroke = Brushes.Green; //reverting color for recording border
                
                btnRecord.Visibility = Visibility.Collapsed;
                btnEditRecordHotKey.Visibility = Visibility.Collapsed;
                btnRecordSeperator.Visibility = Visibility.Collapsed;
                btnRecord.Foreground = Brushes.White;
                btnStop.Visibility = Visibility.Collapsed;
                btnEditStopRecordHotKey.Visibility = Visibility.Collapsed;
                btnPause.Visibility = Visibility.Collapsed;
                btnRecord.IsEnabled = false;
                btnRecord.IsHitTestVisible = false;
                boxSave.Visibility = Visibility.Hidden; //hiding save tools as to not overlap with elements below
                if (regionRecord)
                {
                    Canvas.SetLeft(boxSave, Math.Min(Cut_tl.X + boxDims.ActualWidth + 8, this.Width - boxSave.ActualWidth - 35));
                    Canvas.SetTop(boxSave, Math.Max(Math.Min(Cut_tl.Y - 50, this.Height - 50 - 35), 5) + 10);
                }
                else if (fullScreenRecord)
                {
                    var primaryMonitorBounds = RectangleHelpers.GetPrimaryScreenBounds0Based();
                    var Cut_tl = new Point(primaryMonitorBounds.X / scalingFactor, primaryMonitorBounds.Y / scalingFactor);
                    Canvas.SetLeft(boxSave, Math.Min(Cut_tl.X, this.Width) + 10);
                    Canvas.SetTop(boxSave, Math.Max(Math.Min(Cut_tl.Y - 50, this.Height - 50 - 35), 5) + 10);
                }
                else
                {
                    Canvas.SetLeft(boxSave, Math.Min(Cut_tl.X, this.Width) + 10);
                    Canvas.SetTop(boxSave, Cut_tl.Y + 10);
                }
                boxSave.Visibility = Visibility.Visible; //putting save tools back on canvas
                this.State = RegionRecordState.Recorded;
                recordingTimer.Stop();

                if (App.TeamsClientApplication.Authenticated && Helpers.Helpers.CheckForInternetConnection())
                {
                    this.btnTeams.Visibility = Visibility.Visible;
                }
                else if (App.TeamsClientApplication.Authenticated)
                {
                    App.TeamsClientApplication.Authenticated = false;
                    App.TeamsUser = null;
                    App.MainScreen.SetTeamsStatus();
                }

                if (App.ConnectedToZalsavex && Helpers.Helpers.CheckForInternetConnection()) {
                    this.btnCreateNewZalsavexNotification.Visibility = Visibility.Visible;
                    this.btnAddToExistingZalsavexNotification.Visibility = Visibility.Visible;
                }

                // The paused recorder is resumed and then stopped, each on a worker thread, before
                // State is set to Recorded again.
                await Task.Run(() => {
                    sr.ResumeRecording();
                });
                this.State = RegionRecordState.Recorded;
                await Task.Run(() => {
                    sr.StopRecording();
                    sr.StopRecording();
                });
            }
        }
        #endregion

        // "Save" operation
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Clicks in any state other than Recorded are ignored. The cursor override is cleared
            // before Close so a forced cursor does not outlive the window.
            if (this.State == RegionRecordState.Recorded)
            {
                this.State = RegionRecordState.Save;
                Mouse.OverrideCursor = null;
                this.Close();
            }
        }

        // "Save as" operation
        private void btnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as Save, recording SaveAs as the outcome.
            if (this.State == RegionRecordState.Recorded)
            {
                this.State = RegionRecordState.SaveAs;
                Mouse.OverrideCursor = null;
                this.Close();
            }
        }

        // "Share" operation
        private void BtnShare_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as Save, recording Share as the outcome.
            if (this.State == RegionRecordState.Recorded)
            {
                this.State = RegionRecordState.Share;
                Mouse.OverrideCursor = null;
                this.Close();
            }
        }

        private async void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as Save, recording Copied as the outcome.
            if (this.State == RegionRecordState.Recorded)
            {
                this.State = RegionRecordState.Copied;
                Mouse.OverrideCursor = null;
                this.Close();
            }
        }

        //Windows Teams Integration
        private void UserControl_SendClicked(object sender, dynamic e)
        {
            // The event argument is dynamic, so Channel, Org, Team, Message, IncludeAttachment and
            // FileName are resolved at run time. A missing member raises a RuntimeBinderException.
            // The values are stored before State becomes TeamsShare and the window closes;
            // CloseAll first dismisses the open Teams callout.
            if (this.State == RegionRecordState.Recorded)
            {
                this.selectedChannel = e.Channel;
                this.selectedOrg = e.Org;
                this.selectedTeam = e.Team;
                this.optionalMessage = e.Message;
                this.includeAttachment = e.IncludeAttachment;
                this.filename = e.FileName;

                CalloutPopupService.CloseAll();
                Mouse.OverrideCursor = null;
                this.State = RegionRecordState.TeamsShare;
                this.Close();
            }
        }
        //Windows Teams Integration

        #region Keypad control navigation
        // Check for Esc key to exit out of window
        private async void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes the window in any state. Only a live recording is stopped first, on a
            // worker thread, and the close waits for that stop to finish.
            if (e.Key == Key.Escape)
            {
                Mouse.OverrideCursor = null;
                if (this.State == RegionRecordState.Recording)
                {
                    await Task.Run(() =>
                    {
                        sr.StopRecording();
                        sr.StopRecording();
                    });
                }
                this.Close();   

            }
        }
        #endregion

        /// <summary>
        /// While the Teams callout is open, the busy indicator, the edit, dims and save boxes and
        /// the four resize handles are collapsed. Topmost and repeated Focus keep the window in
        /// front.
        /// </summary>
        private void OnPopupOpenened(object sender, RoutedEventArgs e)
        {
            this.RadBusyIndicator.Visibility = Visibility.Collapsed;
            this.boxEdit.Visibility = Visibility.Collapsed;
            this.boxDims.Visibility = Visibility.Collapsed;
            this.boxSave.Visibility = Visibility.Collapsed;
            this.resizeBL.Visibility = Visibility.Collapsed;
            this.resizeBR.Visibility = Visibility.Collapsed;
            this.resizeTL.Visibility = Visibility.Collapsed;
            this.resizeTR.Visibility = Visibility.Collapsed;
            this.Focus();
            this.Topmost = true;
            this.Focus();
        }

        private void OnPopupClosed(object sender, RoutedEventArgs e)
        {
            // Only the busy indicator and the three boxes are restored; the resize handles stay
            // collapsed.
            this.RadBusyIndicator.Visibility = Visibility.Visible;
            this.boxEdit.Visibility = Visibility.Visible;
            this.boxDims.Visibility = Visibility.Visible;
            this.boxSave.Visibility = Visibility.Visible;
            
        }

        private void btnTeams_Click(object sender, RoutedEventArgs e)
        {
            // With no connection the Teams button is hidden and no popup is built.
            if (!Helpers.Helpers.CheckForInternetConnection())
            {
                this.btnTeams.Visibility = Visibility.Collapsed;
                return;
            }
            var selectionBox = new TeamsIntegrationPopup(filename);
            selectionBox.SendClicked += UserControl_SendClicked;
            // The selection popup is wrapped in a transparent, borderless callout without an
            // arrow. AutoClose is false, so it stays open until code closes it, such as CloseAll
            // in UserControl_SendClicked.
            this.radcallout = new RadCallout
            {
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Content = selectionBox,
                ArrowType = CalloutArrowType.None,
            };
            var popupSettings = new CalloutPopupSettings
            {
                Placement = System.Windows.Controls.Primitives.PlacementMode.Center,
                ShowAnimationDuration = 0.1,
                CloseAnimationDuration = 0.1,
                ShowAnimationType = CalloutAnimation.ScaleFromCenter,
                CloseAnimationType = CalloutAnimation.ScaleFromCenter,
                AutoClose = false
            };
            CalloutPopupService.AddPopupOpenedHandler(this, OnPopupOpenened);
            CalloutPopupService.AddPopupClosedHandler(this, OnPopupClosed);
            CalloutPopupService.Show(this.radcallout, this.rect, popupSettings);
        }

        #region Properties
        public System.Drawing.Image Image { get; private set; }
        #endregion

        #region Bitmap Handler
        /// <summary>
        /// The global mouse handler is detached before the hook is disposed. The recorder is
        /// stopped after the shapes and base image are released.
        /// </summary>
        private void PreClose(object s, EventArgs e)
        {
            try
            {
                DisposeShapes();
                baseImage?.Dispose();

                m_GlobalHook.MouseDown -= M_GlobalHook_MouseDown;
                m_GlobalHook.Dispose();

                sr?.StopRecording();
            }
            catch (OutOfMemoryException)
            {
                GenericPopup popup = new GenericPopup();
                popup.tbNotice.Content = "Failed to capture due to memory issues";
                popup.Show();
                popup.Activate();
            }
            catch (FileNotFoundException)
            {

            }
            // The App-level active-window flags are reset, and memory trimmed, after the
            // OutOfMemory and FileNotFound cases alike. An exception of any other type skips these
            // lines.
            App.ActiveRecordWindow = null;
            App.captureRecordOpen = false;
            NativeMethods.TrimMemoryUse();
        }
        #endregion

        #region IDispose
        /// <summary>
        /// Releases the recorder and the global mouse hook. Each call does nothing when that member
        /// is null.
        /// </summary>
        public void Dispose()
        {
            sr?.Dispose();
            m_GlobalHook?.Dispose();
        }
        #endregion
    }
}
