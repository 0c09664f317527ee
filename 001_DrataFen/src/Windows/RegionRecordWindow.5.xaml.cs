/*
 * Runs the region-record window's two upload actions for the Zalsavex notification service and its
 * freehand and box drawing buttons. Each upload click first checks connectivity, then reuses
 * lastCapture or records a new file on a background task. It wraps the result in a popup and shows
 * that popup in a callout centred on rect. Each freehand mouse-up retires the current
 * FreehandShape and places a fresh one with a higher App.FreehandZIndex, subscribing the same
 * handler again. The btnDeleteFreeHand path instead folds every freehand shape's strokes into one
 * new shape. PlacedFreeHand, the shape providers, highlightBrush and FileSizeExceeded are shared
 * between these handlers.
 */
namespace DrataFen.Windows
{
    using DrataFen.Capture;
    using DrataFen.Config;
    using DrataFen.Drawings;
    using DrataFen.Enums;
    using DrataFen.Helpers;
    using DrataFen.Windows.Controls;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using Telerik.Windows.Controls;
    using Point = System.Windows.Point;
    using File = System.IO.File;
    using MessageBox = System.Windows.MessageBox;
    using Drawing = System.Drawing;

    public partial class RegionRecordWindow : Window
    {
        #region zalsavex

        private async void btnAddToExistingZalsavexNotification_Click(object sender, RoutedEventArgs e)
        {
            // Runs SetCanConnect only when the internet check passes. If either check fails, the
            // Zalsavex session is torn down: both upload buttons are hidden, the client and stored
            // credentials are removed, the status is refreshed and the remembered report defaults
            // are cleared, so the user must log in again.
            if (!DrataFen.Helpers.Helpers.CheckForInternetConnection() || !App.HttpHelper.SetCanConnect())
            {
                btnCreateNewZalsavexNotification.Visibility = Visibility.Collapsed;
                btnAddToExistingZalsavexNotification.Visibility = Visibility.Collapsed;
                App.HttpHelper = null;
                DrataFen.Capture.CredentialUtil.RemoveCredentials("DrataFentureToolZalsavexMeldingenSysteem");
                App.MainPage.SetZalsavexStatus();
                AppConfig.default_zalsavex_description = string.Empty;
                AppConfig.default_zalsavex_category = string.Empty;
                AppConfig.default_zalsavex_enviroment = string.Empty;
                AppConfig.default_zalsavex_application = string.Empty;
                MessageBox.Show("Connection to ZALSAVEX meldingen lost. Please check your connection and log in again!", "Error", MessageBoxButton.OK);
                return;
            }

            // Only Item2, the capture's file path, is read below; the image half of the tuple is
            // never used in this handler.
            Tuple<System.Drawing.Image, string> capture = null;
            DrataFen.Zalsavex.Windows.Popups.AddToExistingMelding addToExistingMeldingPopup;

            // A non-null lastCapture means a recording already exists, so it is handed to the
            // popup without recording again.
            if (lastCapture != null)
            {
                capture = lastCapture;

                // For GIF output the popup gets a 1x1 white placeholder bitmap, the true flag and
                // the file path, not the decoded GIF. The Tag carries the bare name, so
                // "C:\rec\clip.gif" gives "clip".
                if (AppConfig.output_type == DrataFen.Enums.OutputType.Gif)
                {
                    var gifBitMap = ImageHelpers.CreateBitmap(1, 1, System.Drawing.Color.White);
                    gifBitMap.Tag = Path.GetFileNameWithoutExtension(capture.Item2);
                    addToExistingMeldingPopup = new DrataFen.Zalsavex.Windows.Popups.AddToExistingMelding(gifBitMap, true, capture.Item2);
                }
                else
                {
                    // The whole file is copied into memory and the FileStream is closed when the
                    // using block ends. The MemoryStream is not disposed here; the popup keeps it.
                    var ms = new MemoryStream();
                    using (var fs = File.OpenRead(capture.Item2))
                    {
                        fs.CopyTo(ms);
                    }
                    addToExistingMeldingPopup = new DrataFen.Zalsavex.Windows.Popups.AddToExistingMelding(ms, Path.GetFileNameWithoutExtension(capture.Item2), capture.Item2);
                }
            }
            else
            {
                // Only the file name of the animated-capture path is kept. Replace turns every
                // ".gif" into ".mp4", so "rec_1.gif" becomes "rec_1.mp4", and a name without
                // ".gif" passes through unchanged.
                var newFileName = Path.GetFileName(CaptureTasks.GetFilePath(ImageType.Animated, ""));
                // The busy indicator covers the await. GetCapture runs on the thread pool, so the
                // UI thread stays free while recording and encoding finish.
                RadBusyIndicator.IsBusy = true;
                
                // capture is assigned inside the lambda through the closure, so it is set only
                // after the await completes.
                await Task.Run(async () => capture = await GetCapture(newFileName.Replace(".gif", ".mp4"), true));
                RadBusyIndicator.IsBusy = false;
                if (AppConfig.output_type == DrataFen.Enums.OutputType.Gif)
                {
                    // Only this handler's fresh-GIF branch decodes the real file through
                    // ConvertToBitmap. The reuse branch and the create-new handler pass a
                    // placeholder bitmap instead.
                    var gifBitMap = ConvertToBitmap(capture.Item2);
                    gifBitMap.Tag = Path.GetFileNameWithoutExtension(capture.Item2);
                    addToExistingMeldingPopup = new DrataFen.Zalsavex.Windows.Popups.AddToExistingMelding(gifBitMap, true, capture.Item2);
                }
                else
                {
                    // The size check applies only to non-GIF output. The flag is cleared before
                    // prompting, so the next attempt starts without it.
                    if (FileSizeExceeded)
                    {
                        FileSizeExceeded = false;
                        MessageBoxResult mess = MessageBox.Show($"Cannot uploaded recorded file. File size has exceeded the maximum of 100mb. A copy of your recording has been saved locally at: {capture.Item2}. Click ok to open the recorded file. Please try again with a shorter duration.",
                                       "Error while trying to process recording",
                                       MessageBoxButton.OKCancel,
                                       MessageBoxImage.Error);

                        // Both choices end the handler without showing a popup. OK hands the saved
                        // path to Process.Start, and Cancel calls Revert(true).
                        if (mess == MessageBoxResult.OK)
                        {
                            Process.Start(capture.Item2);
                            return;
                        }
                        else
                        {
                            Revert(true);
                            return;
                        }
                    }

                    var ms = new MemoryStream();
                    using (var fs = File.OpenRead(capture.Item2))
                    {
                        fs.CopyTo(ms);
                    }
                    addToExistingMeldingPopup = new DrataFen.Zalsavex.Windows.Popups.AddToExistingMelding(ms, Path.GetFileNameWithoutExtension(capture.Item2), capture.Item2);
                }
            }

            // Send goes to the add-to-existing handler, while add-another and close reuse the
            // create-new handlers.
            addToExistingMeldingPopup.SendClicked += AddToExitingMeldingPopup_SendClicked;
            addToExistingMeldingPopup.AddAnotherClicked += CreateNewMeldingPopup_AddAnotherClicked;
            addToExistingMeldingPopup.CloseButtonClicked += CreateNewMeldingPopup_CloseButtonClicked;

            // The callout is kept in zalsavexCreateNewCallout. Its transparent background and
            // border leave only the popup content visible.
            zalsavexCreateNewCallout = new RadCallout()
            {
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Content = addToExistingMeldingPopup,
                ArrowType = CalloutArrowType.Triangle
            };

            // AutoClose is off, so the callout stays open until it is closed explicitly, for
            // example by CalloutPopupService.CloseAll in CreateNewMeldingPopup_AddAnotherClicked.
            // Both animations are set to the same short duration.
            var settings = new CalloutPopupSettings()
            {
                Placement = PlacementMode.Center,
                ShowAnimationDuration = 0.1,
                CloseAnimationDuration = 0.1,
                ShowAnimationType = CalloutAnimation.Reveal,
                CloseAnimationType = CalloutAnimation.Reveal,
                AutoClose = false,
            };

            // All three handlers are detached before the opened handler is attached once. This
            // keeps repeated clicks from stacking duplicate subscriptions, and leaves both closed
            // handlers detached afterwards.
            CalloutPopupService.RemovePopupOpenedHandler(this, OnPopupOpenened);
            CalloutPopupService.RemovePopupClosedHandler(this, OnPopupClosed);
            CalloutPopupService.RemovePopupClosedHandler(this, OnCreateNewMeldingPopupClosed);

            CalloutPopupService.AddPopupOpenedHandler(this, OnPopupOpenened);

            CalloutPopupService.Show(zalsavexCreateNewCallout, rect, settings);
        }

        /// <summary>
        /// Follows the same steps as the add-to-existing handler, with three differences. The send
        /// event goes to CreateNewMeldingPopup_SendClicked. A freshly recorded GIF also gets the
        /// 1x1 placeholder. A reused non-GIF capture passes its name with the extension.
        /// </summary>
        private async void btnCreateNewZalsavexNotification_Click(object sender, RoutedEventArgs e)
        {
            if (!DrataFen.Helpers.Helpers.CheckForInternetConnection() || !App.HttpHelper.SetCanConnect())
            {
                btnCreateNewZalsavexNotification.Visibility = Visibility.Collapsed;
                btnAddToExistingZalsavexNotification.Visibility = Visibility.Collapsed;
                App.HttpHelper = null;
                DrataFen.Capture.CredentialUtil.RemoveCredentials("DrataFentureToolZalsavexMeldingenSysteem");
                App.MainPage.SetZalsavexStatus();
                AppConfig.default_zalsavex_description = string.Empty;
                AppConfig.default_zalsavex_category = string.Empty;
                AppConfig.default_zalsavex_enviroment = string.Empty;
                AppConfig.default_zalsavex_application = string.Empty;
                MessageBox.Show("Connection to ZALSAVEX meldingen lost. Please check your connection and log in again!", "Error", MessageBoxButton.OK);
                return;
            }

            Tuple<System.Drawing.Image, string> capture = null;
            DrataFen.Zalsavex.Windows.Popups.CreateNewMelding createNewMeldingPopup;

            if (lastCapture != null)
            {
                capture = lastCapture;

                if (AppConfig.output_type == DrataFen.Enums.OutputType.Gif)
                {
                    var gifBitMap = ImageHelpers.CreateBitmap(1, 1, System.Drawing.Color.White);
                    gifBitMap.Tag = Path.GetFileNameWithoutExtension(capture.Item2);
                    createNewMeldingPopup = new DrataFen.Zalsavex.Windows.Popups.CreateNewMelding(gifBitMap, true, capture.Item2);
                }
                else
                {
                    var ms = new MemoryStream();
                    using (var fs = File.OpenRead(capture.Item2))
                    {
                        fs.CopyTo(ms);
                    }
                    // Path.GetFileName keeps the extension here, for example "clip.mp4", whereas
                    // the freshly recorded branch below passes just "clip".
                    createNewMeldingPopup = new DrataFen.Zalsavex.Windows.Popups.CreateNewMelding(ms, Path.GetFileName(capture.Item2), capture.Item2);
                }
            }
            else
            {
                var newFileName = Path.GetFileName(CaptureTasks.GetFilePath(ImageType.Animated, ""));
                RadBusyIndicator.IsBusy = true;
                await Task.Run(async () => capture = await GetCapture(newFileName.Replace(".gif", ".mp4"), true));
                RadBusyIndicator.IsBusy = false;
                if (AppConfig.output_type == DrataFen.Enums.OutputType.Gif)
                {
                    // Unlike the add-to-existing handler, a new GIF recording is not decoded here;
                    // the popup receives only the placeholder and the path.
                    var gifBitMap = ImageHelpers.CreateBitmap(1, 1, System.Drawing.Color.White);
                    gifBitMap.Tag = Path.GetFileNameWithoutExtension(capture.Item2);
                    createNewMeldingPopup = new DrataFen.Zalsavex.Windows.Popups.CreateNewMelding(gifBitMap, true, capture.Item2);
                }
                else
                {
                    if (FileSizeExceeded)
                    {
                        FileSizeExceeded = false;
                        MessageBoxResult mess = MessageBox.Show($"Cannot uploaded recorded file. File size has exceeded the maximum of 100mb. A copy of your recording has been saved locally at: {capture.Item2}. Click ok to open the recorded file. Please try again with a shorter duration.",
                                       "Error while trying to process recording",
                                       MessageBoxButton.OKCancel,
                                       MessageBoxImage.Error);

                        if (mess == MessageBoxResult.OK)
                        {
                            Process.Start(capture.Item2);
                            return;
                        }
                        else
                        {
                            Revert(true);
                            return;
                        }
                    }

                    // The MemoryStream is left open for the popup; only the FileStream is
                    // disposed.
                    var ms = new MemoryStream();
                    using (var fs = File.OpenRead(capture.Item2))
                    {
                        fs.CopyTo(ms);
                    }
                    createNewMeldingPopup = new DrataFen.Zalsavex.Windows.Popups.CreateNewMelding(ms, Path.GetFileNameWithoutExtension(capture.Item2), capture.Item2);
                }
            }


            createNewMeldingPopup.SendClicked += CreateNewMeldingPopup_SendClicked;
            createNewMeldingPopup.AddAnotherClicked += CreateNewMeldingPopup_AddAnotherClicked;
            createNewMeldingPopup.CloseButtonClicked += CreateNewMeldingPopup_CloseButtonClicked;

            zalsavexCreateNewCallout = new RadCallout()
            {
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Content = createNewMeldingPopup,
                ArrowType = CalloutArrowType.Triangle
            };

            var settings = new CalloutPopupSettings()
            {
                Placement = PlacementMode.Center,
                ShowAnimationDuration = 0.1,
                CloseAnimationDuration = 0.1,
                ShowAnimationType = CalloutAnimation.Reveal,
                CloseAnimationType = CalloutAnimation.Reveal,
                AutoClose = false,
            };

            // The handlers are detached and attached again in the same order as in the
            // add-to-existing handler, so switching between the two buttons never leaves two
            // opened handlers attached.
            CalloutPopupService.RemovePopupOpenedHandler(this, OnPopupOpenened);
            CalloutPopupService.RemovePopupClosedHandler(this, OnPopupClosed);
            CalloutPopupService.RemovePopupClosedHandler(this, OnCreateNewMeldingPopupClosed);

            CalloutPopupService.AddPopupOpenedHandler(this, OnPopupOpenened);

            CalloutPopupService.Show(zalsavexCreateNewCallout, rect, settings);
        }

        /// <summary>
        /// GDI+ requires the source stream to stay open for as long as an Image made by FromStream
        /// is in use. Copying into a new Bitmap lets both the image and the file stream be disposed
        /// before returning. For a GIF the copy keeps a single frame. File.Open with only a mode
        /// asks for read-write access with no sharing, so it throws if the file is missing,
        /// read-only or held open elsewhere.
        /// </summary>
        public Drawing.Bitmap ConvertToBitmap(string fileName)
        {
            Drawing.Bitmap bitmap;
            using (Stream bmpStream = System.IO.File.Open(fileName, System.IO.FileMode.Open))
            {
                using (Drawing.Image image = Drawing.Image.FromStream(bmpStream))
                {
                    bitmap = new Drawing.Bitmap(image);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Brings back the busy indicator and the edit, dimension and save boxes that are hidden
        /// while the popup is up.
        /// </summary>
        private void CreateNewMeldingPopup_CloseButtonClicked(object sender, object e)
        {
            RadBusyIndicator.Visibility = Visibility.Visible;
            boxEdit.Visibility = Visibility.Visible;
            boxDims.Visibility = Visibility.Visible;
            boxSave.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Drops the callout reference and makes clickableRect usable again. Unlike the
        /// close-button handler it does not show boxDims.
        /// </summary>
        private void OnCreateNewMeldingPopupClosed(object sender, RoutedEventArgs e)
        {
            zalsavexCreateNewCallout = null;
            clickableRect.Visibility = Visibility.Visible;

            RadBusyIndicator.Visibility = Visibility.Visible;
            boxEdit.Visibility = Visibility.Visible;
            boxSave.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Escape stops an active recording on a background task and waits for it to finish before
        /// the window closes, so the UI thread is not blocked during the stop.
        /// </summary>
        private async void parentWnd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Any cursor override left by a drawing tool is cleared first, so it does not
                // outlive the window.
                Mouse.OverrideCursor = null;
                if (State == RegionRecordState.Recording)
                {
                    await Task.Run(() =>
                    {
                        sr.StopRecording();
                        sr.StopRecording();
                    });
                }
                Close();
            }
        }
        /// <summary>
        /// Does the same as the Escape path: clears the cursor override, stops an active recording
        /// off the UI thread, then closes.
        /// </summary>
        private async void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = null;
            if (State == RegionRecordState.Recording)
            {
                await Task.Run(() =>
                {
                    sr.StopRecording();
                    sr.StopRecording();
                });
            }
            Close();
        }

        /// <summary>
        /// Closes every open callout before reverting, so no popup stays attached to the reverted
        /// view.
        /// </summary>
        private void CreateNewMeldingPopup_AddAnotherClicked(object sender, object e)
        {
            CalloutPopupService.CloseAll();
            Revert(true);
        }

        /// <summary>
        /// Weighs the background's channels with the Rec. 709 luma coefficients. White
        /// (255,255,255) scores 255 and yellow (255,255,0) about 236.6, both above 192, so the
        /// FGCol resource is used. Mid grey (128,128,128) scores 128 and gets White. FindResource
        /// throws if FGCol is not defined.
        /// </summary>
        public System.Windows.Media.Color fgCol => (0.2126 * bgCol.R + 0.7152 * bgCol.G + 0.0722 * bgCol.B) > 192 ? (System.Windows.Media.Color)FindResource("FGCol") : Colors.White;

        private void btnDeleteFreeHand_Click(object sender, RoutedEventArgs e)
        {
            // A second click on the highlighted button only clears the shape providers and the
            // cursor override, which turns the tool off.
            if (btnDeleteFreeHand.Foreground == highlightBrush)
            {
                CleanShapeProv();
                Mouse.OverrideCursor = null;
            }
            else
            {
                CleanShapeProv();
                clickableRect.Visibility = Visibility.Visible;
                // Maps each existing stroke to a point list plus the colour and width of the shape
                // that owns it. Every stroke of one shape gets that shape's first positions key. A
                // stroke appearing twice would make Add throw.
                var strokes = new Dictionary<Stroke, KeyValuePair<IReadOnlyList<Drawing.Point>, KeyValuePair<Drawing.Color, int>>>();
                var freehandsToRemove = new List<UIElement>();
                foreach (var item in cvsMain.Children.OfType<FreehandShape>())
                {
                    foreach (var tmp in item.drawingCanvas.Strokes)
                    {
                        // Each FreehandShape here must wrap a FreehandDrawingShape with at least
                        // one positions entry, or the cast result or First() throws.
                        strokes.Add(tmp, new KeyValuePair<IReadOnlyList<Drawing.Point>, KeyValuePair<Drawing.Color, int>>(((item.Shape as FreehandDrawingShape).positions.First().Key), new KeyValuePair<Drawing.Color, int>((item.Shape as FreehandDrawingShape).BorderColor, (item.Shape as FreehandDrawingShape).BorderSize)));
                    }
                    freehandsToRemove.Add(item);
                }
                // Removal runs as a second pass because changing cvsMain.Children while
                // enumerating it would throw.
                foreach (var item in freehandsToRemove)
                {
                    cvsMain.Children.Remove(item);
                }
                // This provider uses drawingColor and DrawingThickness rather than the pencil
                // settings. It passes the merged strokes, so one new shape carries every earlier
                // stroke.
                FreeHandShapeProvider = () =>
                {
                    System.Windows.Point loc = PointToScreenCorrected(Mouse.GetPosition(this));
                    return new FreehandShape(baseImage, rect, new Drawing.Point((int)Cut_tl.X, (int)Cut_tl.Y), AnnotateUtil.genFreeHandDrawingShape(LineWidths[CurrentLineWidthIdx], fgCol, drawingColor, (int)DrawingThickness, cvsMain.Children.OfType<FreehandShape>().LastOrDefault()), true, null, true, bigX, differentScalingFactors, scalingFactor, false, strokes);
                };
                btnDeleteFreeHand.Foreground = highlightBrush;
                FreehandShape o = FreeHandShapeProvider();
                if (o != null)
                    cvsMain.Children.Add(o);
                PlacedFreeHand = o;
                PlacedFreeHand.Deleted += PlacedFreeHand_Deleted;
                PlacedFreeHand.DrawLineStart(null, null);
                PlacedFreeHand.DrawLineStop(null, null);
                // Each finished stroke on this canvas raises DrawingCanvas_MouseLeftButtonUp2,
                // which merges all strokes again into a fresh shape.
                PlacedFreeHand.drawingCanvas.MouseLeftButtonUp += DrawingCanvas_MouseLeftButtonUp2;
                updateBtnRevert(true);
            }
        }

        private void btnFreeHand_Click(object sender, RoutedEventArgs e)
        {
            if (btnFreeHand.Foreground == highlightBrush)
            {
                CleanShapeProv();
                Mouse.OverrideCursor = null;
            }
            else
            {
                CleanShapeProv();
                FreeHandShapeProvider = () =>
                {
                    System.Windows.Point loc = PointToScreenCorrected(Mouse.GetPosition(this));
                    return new FreehandShape(baseImage, rect, new Drawing.Point((int)Cut_tl.X, (int)Cut_tl.Y), AnnotateUtil.genFreeHandDrawingShape(LineWidths[CurrentLineWidthIdx], fgCol, pencilColor, pencilThickness, cvsMain.Children.OfType<FreehandShape>().LastOrDefault()), true, null, true, bigX, differentScalingFactors, scalingFactor);
                };
                btnFreeHand.Foreground = highlightBrush;
                clickableRect.Visibility = Visibility.Visible;
                FreehandShape o = FreeHandShapeProvider();
                // The shared counter is raised before it is assigned, so with the counter at 4 the
                // new shape gets z-index 5 and sits above every earlier freehand shape.
                App.FreehandZIndex++;
                Panel.SetZIndex(o, App.FreehandZIndex);
                if (o != null)
                    cvsMain.Children.Add(o);
                PlacedFreeHand = o;
                PlacedFreeHand.DrawLineStart(null,null);
                PlacedFreeHand.DrawLineStop(null, null);
                // Subscribing the handler that creates the next shape makes each mouse-up chain on
                // to a new drawing surface.
                PlacedFreeHand.drawingCanvas.MouseLeftButtonUp += DrawingCanvas_MouseLeftButtonUp;
                updateBtnRevert(true);
            }
        }

        /// <summary>
        /// Leaves the just-drawn shape on the canvas and stacks a new empty FreehandShape above it
        /// for the next stroke. Once a shape has been added, btnDeleteFreeHand is shown.
        /// </summary>
        private void DrawingCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CleanShapeProv();
            FreeHandShapeProvider = () =>
            {
                System.Windows.Point loc = PointToScreenCorrected(Mouse.GetPosition(this));
                return new FreehandShape(baseImage, rect, new Drawing.Point((int)Cut_tl.X, (int)Cut_tl.Y), AnnotateUtil.genFreeHandDrawingShape(LineWidths[CurrentLineWidthIdx], fgCol, pencilColor, pencilThickness, cvsMain.Children.OfType<FreehandShape>().LastOrDefault()), true, null, true, bigX, differentScalingFactors, scalingFactor);
            };
            clickableRect.Visibility = Visibility.Visible;
            btnFreeHand.Foreground = highlightBrush;
            FreehandShape o = FreeHandShapeProvider();
            App.FreehandZIndex++;
            Panel.SetZIndex(o, App.FreehandZIndex);
            if (o != null)
            {
                cvsMain.Children.Add(o);
                btnDeleteFreeHand.Visibility = Visibility.Visible;
            }
            PlacedFreeHand = o;
            PlacedFreeHand.DrawLineStart(null, null);
            PlacedFreeHand.DrawLineStop(null, null);
            PlacedFreeHand.drawingCanvas.MouseLeftButtonUp += DrawingCanvas_MouseLeftButtonUp;
            updateBtnRevert(true);
        }

        /// <summary>
        /// Unlike btnDeleteFreeHand_Click, this collects from each shape's strokes dictionary,
        /// copying its entries as they are. It builds the replacement shape with the pencil colour
        /// and thickness.
        /// </summary>
        private void DrawingCanvas_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
            CleanShapeProv();
            var strokes = new Dictionary<Stroke, KeyValuePair<IReadOnlyList<Drawing.Point>, KeyValuePair<Drawing.Color, int>>>();
            var freehandsToRemove = new List<UIElement>();
            foreach (var item in cvsMain.Children.OfType<FreehandShape>())
            {
                foreach (var tmp in item.strokes)
                {
                    // A stroke key already added from an earlier shape makes Add throw.
                    strokes.Add(tmp.Key, new KeyValuePair<IReadOnlyList<Drawing.Point>, KeyValuePair<Drawing.Color, int>>(tmp.Value.Key, tmp.Value.Value));
                }
                freehandsToRemove.Add(item);
            }
            foreach (var item in freehandsToRemove)
            {
                cvsMain.Children.Remove(item);
            }
            FreeHandShapeProvider = () =>
            {
                System.Windows.Point loc = PointToScreenCorrected(Mouse.GetPosition(this));
                return new FreehandShape(baseImage, rect, new Drawing.Point((int)Cut_tl.X, (int)Cut_tl.Y), AnnotateUtil.genFreeHandDrawingShape(LineWidths[CurrentLineWidthIdx], fgCol, pencilColor, pencilThickness, cvsMain.Children.OfType<FreehandShape>().LastOrDefault()), true, null, true, bigX, differentScalingFactors, scalingFactor, false, strokes);
            };
            btnDeleteFreeHand.Foreground = highlightBrush;
            clickableRect.Visibility = Visibility.Visible;
            FreehandShape o = FreeHandShapeProvider();
            App.FreehandZIndex++;
            Panel.SetZIndex(o, App.FreehandZIndex);
            if (o != null)
                cvsMain.Children.Add(o);
            PlacedFreeHand = o;
            PlacedFreeHand.Deleted += PlacedFreeHand_Deleted;
            PlacedFreeHand.DrawLineStart(null, null);
            PlacedFreeHand.DrawLineStop(null, null);
            PlacedFreeHand.drawingCanvas.MouseLeftButtonUp += DrawingCanvas_MouseLeftButtonUp2;
            updateBtnRevert(true);
        }

        /// <summary>
        /// Removes the shape that raised Deleted from the canvas and passes false to
        /// updateBtnRevert, where the placement handlers pass true.
        /// </summary>
        private void PlacedFreeHand_Deleted(object sender, EventArgs e)
        {
            cvsMain.Children.Remove(sender as UIElement);
            updateBtnRevert(false);
        }
        /// <summary>
        /// Toggles the box tool in the same way as the freehand button, but only installs
        /// ShapeProvider, so no shape is created until the provider is invoked.
        /// </summary>
        private void btnBox_Click(object sender, RoutedEventArgs e)
        {
            if (btnBox.Foreground == highlightBrush)
            {
                CleanShapeProv();
                Mouse.OverrideCursor = null;
            }
            else
            {
                CleanShapeProv();
                clickableRect.Visibility = Visibility.Visible;
                ShapeProvider = () =>
                {
                    System.Windows.Point loc = PointToScreenCorrected(Mouse.GetPosition(this));
                    // The box is anchored at the corrected screen point of the cursor, truncated
                    // to integers, and styled from the last rectangle on the canvas.
                    // IsChecked.Value throws if the checkbox is in its indeterminate state.
                    return new ShapeWrapper(baseImage, new Drawing.Point((int)loc.X, (int)loc.Y),AnnotateUtil.genRectangleDrawingShape(LineWidths[CurrentLineWidthIdx], bgCol, cvsMain.Children.OfType<ShapeWrapper>().LastOrDefault(x => x.Shape is RectangleDrawingShape)), true, null, false, bigX, differentScalingFactors, scalingFactor, false, !checkShowDrawingOptions.IsChecked.Value);
                };
                btnBox.Foreground = highlightBrush;
            }
        }
        #endregion
    }
}
