/*
 * Produces the saved output of a screen-region recording and drives the selection overlay's mouse,
 * keyboard and layout behavior. GetCapture takes the recorder's mp4 at sr.Options.OutputPath,
 * optionally cuts and rejoins the spans in trimmingTimeStamps through ffmpeg commands, converts to
 * GIF via CreateGif when that output type is configured, and caches the result in lastCapture for
 * later calls. Corner-handle presses call DragStart, mouse moves go to DragMove, which shifts the
 * Cut_tl_ and Cut_br_ corners, and a left release reaches LMBUp, which finishes the first
 * selection, calls DragStop or hands off to LMBPlaceFinish depending on State. Right-click and
 * Escape close the window in Ready and call Revert in the other states they check, and
 * PointToScreenCorrected supplies the coordinates DragMove works in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrataFen.Capture;
using DrataFen.Config;
using DrataFen.Extensions;
using DrataFen.Helpers;

namespace DrataFen.Windows
{
    public partial class RegionRecordWindow
    {
        /// <summary>
        /// The returned tuple pairs an Image with the path of the saved file. On any exception, or
        /// when sr is null or stop-start recording is disabled, lastCapture is cleared and null is
        /// returned. The output name is fileName with every "gif" replaced by "mp4", placed in the
        /// local recording folder, so "clip.gif" becomes "clip.mp4".
        /// </summary>
        public async Task<Tuple<System.Drawing.Image, string>> GetCapture(string fileName = null, bool forZalsavexCapture = false)
        {
            string filepath = Path.Combine(CaptureTasks.getLocalRecordingSavePath(), fileName.Replace("gif", "mp4"));

            try
            {
                // A cached result is reused. For GIF output outside the Zalsavex path, a new Image
                // is loaded from the cached file on each call, and the caller owns it.
                if (!forZalsavexCapture && lastCapture != null)
                {
                    if (AppConfig.output_type == Enums.OutputType.Gif)
                    {
                        System.Drawing.Image img = System.Drawing.Image.FromFile(lastCapture.Item2);
                        return new Tuple<System.Drawing.Image, string>(img, lastCapture.Item2);
                    }

                    return lastCapture;
                }
                else if (lastCapture != null)
                {
                    // The Zalsavex path returns the cached tuple as it is, with no reload even for
                    // GIF output.
                    return lastCapture;
                }


                if (sr != null)
                {
                    // Both a non-null sr and allow_stop_start_recording are needed for any output;
                    // otherwise control falls through to the null return at the end.
                    if (AppConfig.allow_stop_start_recording)
                    {
                        // Any count other than one, zero included, cuts the recording into the
                        // listed spans and rejoins them; exactly one entry skips cutting and uses
                        // the recorder's file unchanged.
                        if (trimmingTimeStamps.Count != 1)
                        {
                            List<string> tempFilePaths = new List<string>();

                            //Cut out the parts that should be cutted away
                            foreach (var cutPart in trimmingTimeStamps)
                            {
                                // GetTempFileName creates an empty .tmp file and returns its path;
                                // only that name with an mp4 extension goes to ffmpeg, so each cut
                                // lands in the temp folder.
                                string tempFilePath = System.IO.Path.ChangeExtension(Path.GetTempFileName(), "mp4");
                                tempFilePaths.Add(tempFilePath.Replace('\\', '/'));
                                // Each entry is a start and an end offset; ffmpeg gets the start
                                // as -ss and the span length as -t, so the entry (3, 8) writes a
                                // span of length 5 starting at 3 into its own temp mp4.
                                string ffmpegArg = string.Format("-i \"{0}\" -ss {1} -t {2} \"{3}\"",
                                    sr.Options.OutputPath, cutPart.Item1, cutPart.Item2 - cutPart.Item1, tempFilePath);
                                sr.RunCommand(ffmpegArg);

                                // Blocks until ffmpeg's output file exists, so every cut is
                                // present before the source recording is deleted below.
                                while (!File.Exists(tempFilePath))
                                {
                                }
                            }


                            //Delete old cut file
                            File.SetAttributes(sr.Options.OutputPath, FileAttributes.Normal);
                            // The Normal attribute set just above clears read-only so this delete
                            // can succeed; the loop after it spins until the source file is gone.
                            File.Delete(sr.Options.OutputPath);

                            while (File.Exists(sr.Options.OutputPath))
                            {
                            }


                            //Create txt file with parts
                            StringBuilder sb = new StringBuilder();
                            foreach (var filePath in tempFilePaths)
                            {
                                // Writes one concat-demuxer entry per cut, in cut order. Only the
                                // file name is written; ffmpeg resolves such relative entries
                                // against the list file's folder, which is the same temp folder as
                                // the cuts.
                                sb.AppendLine("file '" + Path.GetFileName(filePath) + "'");
                            }

                            // The list file also comes from GetTempFileName, so it sits in the
                            // temp folder beside the cut parts.
                            string textFilePath = System.IO.Path.ChangeExtension(Path.GetTempFileName(), "txt");
                            File.WriteAllText(textFilePath, sb.ToString());

                            // Spins until the list file is visible before ffmpeg is asked to read
                            // it.
                            while (!File.Exists(textFilePath))
                            {
                            }


                            //Create new cut file
                            string ffmpegConcatArg =
                                $"-f concat -safe 0 -i \"{textFilePath.Replace('\\', '/')}\" -c copy \"{filepath}\"";
                            // -safe 0 lets the concat demuxer accept the listed paths, and -c copy
                            // joins the parts by stream copy without re-encoding, writing straight
                            // to filepath.
                            sr.RunCommand(ffmpegConcatArg);

                            // Blocks until the joined output exists, since the GIF step and the
                            // size check below read it.
                            while (!File.Exists(filepath))
                            {
                            }

                            if (AppConfig.output_type == Enums.OutputType.Gif)
                            {
                                // The gif is named after the recorder's path: its last three
                                // characters are dropped and "gif" appended, so rec.mp4 becomes
                                // rec.gif.
                                string gifPath = sr.Options.OutputPath.Substring(0, sr.Options.OutputPath.Length - 3) + "gif";
                                string mp4Path = filepath;
                                // If conversion fails, CreateGif shows its message box and the
                                // absent gif makes the FileInfo length read below throw, which
                                // ends in the null return.
                                CreateGif(mp4Path, gifPath, forZalsavexCapture);

                                if (!forZalsavexCapture)
                                {
                                    // In the Zalsavex path Image is not reloaded, so the returned
                                    // tuple carries whatever Image held before.
                                    Image = System.Drawing.Image.FromFile(gifPath);
                                }

                                if (AppConfig.output_type == Enums.OutputType.Gif)
                                {
                                    File.SetAttributes(filepath, FileAttributes.Normal); 
                                    File.Delete(filepath);
                                }

                                // The mp4 at filepath is gone, so both paths measure and
                                // return the gif.
                                filepath = gifPath;
                            }


                            // The size check runs on the final file, mp4 or gif; a size above 100
                            // as measured by ToMb only raises FileSizeExceeded, and the capture is
                            // still returned.
                            FileInfo info = new FileInfo(filepath);
                            long sizeInBytes = info.Length;
                            double sizeInMegabytes = sizeInBytes.ToMb();

                            if (sizeInMegabytes > 100)
                            {
                                FileSizeExceeded = true;
                            }


                            // Caching the result lets repeated calls return it without running
                            // ffmpeg again.
                            lastCapture = new Tuple<System.Drawing.Image, string>(Image, filepath);

                            return lastCapture;
                        }
                        else
                        {
                            if (AppConfig.output_type == Enums.OutputType.Gif)
                            {
                                string gifPath = sr.Options.OutputPath.Substring(0, sr.Options.OutputPath.Length - 3) + "gif";
                                // Here the gif is encoded straight from the recorder's mp4, which
                                // is then deleted, leaving only the gif.
                                string mp4Path = sr.Options.OutputPath;
                                CreateGif(mp4Path, gifPath, forZalsavexCapture);
                                
                                if (!forZalsavexCapture)
                                {
                                    Image = System.Drawing.Image.FromFile(gifPath); 
                                }

                                if (AppConfig.output_type == Enums.OutputType.Gif)
                                {
                                    File.SetAttributes(sr.Options.OutputPath, FileAttributes.Normal);
                                    File.Delete(sr.Options.OutputPath);   
                                }

                                filepath = gifPath;
                            }
                            else
                            {
                                // For mp4 output the recording is moved to filepath; File.Move
                                // throws if a file already exists there, and the catch then yields
                                // null.
                                File.SetAttributes(sr.Options.OutputPath, FileAttributes.Normal);
                                File.Move(sr.Options.OutputPath, filepath);
                            }



                            // Cached the same way as the multi-part result; this branch does not
                            // set FileSizeExceeded.
                            lastCapture = new Tuple<System.Drawing.Image, string>(Image, filepath);
                            return lastCapture;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached on exceptions and when the recording preconditions fail; clearing
            // lastCapture makes the next call start over instead of reusing an old result.
            lastCapture = null;
            return lastCapture;
        }

        /// <summary>
        /// Returns true only when the encoder reports success and the gif file exists afterward; on
        /// failure the user sees a message box before false is returned.
        /// </summary>
        private bool CreateGif(string mp4Path, string gifPath, bool useLowQuality = false)
        {
            bool gifResult = false;

            gifResult = sr.FFmpegEncodeAsGIF(mp4Path, gifPath, true);


            gifResult &= File.Exists(gifPath);

            if (!gifResult)
            {
                MessageBox.Show("Could not convert recording. Please contact the developer if this occurs more often!",
                    "Error!");
            }

            return gifResult;
        }

        /// <summary>
        /// Both left-release handlers funnel into LMBUp, this one for routed events and
        /// RC_MouseLeftUp for mouse-button events.
        /// </summary>
        private void RC_MouseLeftUpRouted(object sender, RoutedEventArgs e)
        {
            LMBUp(e);
        }

        private void RC_LMBDown(object sender, RoutedEventArgs e)
        {
        }

        private void RC_MouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            LMBUp(e);
        }

        /// <summary>
        /// Each corner handle starts a drag in its own resize mode with limitDrag left at None, so
        /// DragMove takes the default branch and moves that corner on both axes.
        /// </summary>
        private void TL_LMBDown(object s, MouseButtonEventArgs e)
        {
            DragStart(s, e, DragMode.ResizeTL);
        }

        private void TR_LMBDown(object s, MouseButtonEventArgs e)
        {
            DragStart(s, e, DragMode.ResizeTR);
        }

        private void BL_LMBDown(object s, MouseButtonEventArgs e)
        {
            DragStart(s, e, DragMode.ResizeBL);
        }

        private void BR_LMBDown(object s, MouseButtonEventArgs e)
        {
            DragStart(s, e, DragMode.ResizeBR);
        }

        /// <summary>
        /// Does nothing unless showResizeButtons is set. Otherwise it hides the edit box and option
        /// controls for the length of the drag, stores the mode and axis limit that DragMove reads,
        /// marks the event handled, and captures the mouse on the sender so later move and release
        /// events reach it even when the pointer leaves the handle.
        /// </summary>
        public void DragStart(object s, MouseButtonEventArgs e, DragMode drg,
            RegionCapture.LimitDrag limitDrag = RegionCapture.LimitDrag.None)
        {
            if (showResizeButtons == false)
            {
                return;
            }

            boxEdit.Visibility = Visibility.Collapsed;

            boxDims.Opacity = 0;

            checkShowCursor.Visibility = Visibility.Collapsed;
            checkShowDrawingOptions.Visibility = Visibility.Collapsed;
            dimsSeperator.Visibility = Visibility.Collapsed; 
            dimsSeperator2.Visibility = Visibility.Collapsed;
            outputTypeText.Visibility = Visibility.Collapsed;
            recordingType.Visibility = Visibility.Collapsed;
            btnWithAudio.Visibility = Visibility.Collapsed;
            checkRecordAudio.Visibility = Visibility.Collapsed;
            additionalOptions.Visibility = Visibility.Collapsed;
            
            this.dragMode = drg;
            this.limitDrag = limitDrag;
            isDrag = true;
            e.Handled = true;

            var element = s as FrameworkElement;
            // The capture taken here is released in DragStop, which releases it from every element
            // that may hold it.
            element.CaptureMouse();
        }

        /// <summary>
        /// Reverses DragStart: shows the dimensions and option controls again, with the audio and
        /// additional options only when recordingType's first entry is selected, and keeps the
        /// quality controls collapsed. The sender is not read, which lets LMBUp call it with null.
        /// </summary>
        public void DragStop(object s, RoutedEventArgs e)
        {
            boxDims.Opacity = 1;
            dimsSeperator2.Visibility = Visibility.Visible;
            outputTypeText.Visibility = Visibility.Visible;
            recordingType.Visibility = Visibility.Visible;
            
            if (recordingType.SelectedIndex == 0)
            {
                btnWithAudio.Visibility = Visibility.Visible;
                checkRecordAudio.Visibility = Visibility.Visible;
                additionalOptions.Visibility = Visibility.Visible;
            }
            
            recordingQuality.Visibility = Visibility.Collapsed;
            recordingQualityText.Visibility = Visibility.Collapsed;

            boxEdit.Visibility = Visibility.Visible;
            checkShowCursor.Visibility = Visibility.Visible;
            dimsSeperator.Visibility = Visibility.Visible;
            checkShowDrawingOptions.Visibility = Visibility.Visible;

            isDrag = false;
            // Resetting last to the default Point makes the next drag's first DragMove only record
            // a starting position instead of jumping by the distance moved since this drag ended.
            last = new Point();
            this.ReleaseMouseCapture();

            // The capture may be held by the window, the clickable area or any of the four corner
            // handles, so each is released.
            clickableRect.ReleaseMouseCapture();

            resizeBL.ReleaseMouseCapture();
            resizeBR.ReleaseMouseCapture();
            resizeTL.ReleaseMouseCapture();
            resizeTR.ReleaseMouseCapture();

            Mouse.OverrideCursor = null;
            e.Handled = true;

            // Reference comparison: the freehand tool counts as active only when its Foreground is
            // the very highlightBrush instance. In that case the shape providers are reset and a
            // fresh freehand shape is built over the new region, with Cut_tl as its origin and the
            // most recently added FreehandShape on the canvas, or null, passed on.
            if (btnFreeHand.Foreground == highlightBrush)
            {
                CleanShapeProv();


                FreeHandShapeProvider = () => new Controls.FreehandShape(baseImage, rect,
                    new System.Drawing.Point((int) Cut_tl.X,
                        (int) Cut_tl.Y),
                    AnnotateUtil.genFreeHandDrawingShape(
                        LineWidths[CurrentLineWidthIdx],
                        fgCol,
                        drawingColor,
                        (int) DrawingThickness,
                        cvsMain.Children.OfType<Controls.FreehandShape>().LastOrDefault()), true, drawOnScreenWindow: true, bigX: this.bigX,
                    differentScalingFactors: differentScalingFactors, scalingFactor: this.scalingFactor);


                clickableRect.Visibility = Visibility.Visible;
                btnFreeHand.Foreground = highlightBrush;


                var shpF = FreeHandShapeProvider();
                if (shpF != null)
                {
                    cvsMain.Children.Add(shpF);
                }

                PlacedFreeHand = shpF;
                PlacedFreeHand.DrawLineStart();
                PlacedFreeHand.DrawLineStop();
                
                PlacedFreeHand.drawingCanvas.MouseLeftButtonUp += DrawingCanvas_MouseLeftButtonUp;       
            }
        }

        /// <summary>
        /// Runs only while isDrag is set. Positions come from PointToScreenCorrected, and each
        /// event applies the whole-pixel change since the previous event to the corners chosen by
        /// dragMode, then refreshes the preview and moves the edit box below the region.
        /// </summary>
        public void DragMove(object s, MouseEventArgs e)
        {
            if (isDrag)
            {
                Point mPos = PointToScreenCorrected(Mouse.GetPosition(this));

                if (last == default(Point))
                {
                    last = mPos;
                    return;
                }

                Vector sc = mPos - last;
                last = mPos;

                // Steps are taken by truncation, and the dropped fractions build up in errX and
                // errY; once a total reaches a whole pixel it is added to the step and removed
                // from the total. Example: moves of 2.7 then 2.6 give steps of 2 then 3, leaving
                // 0.7 then 0.3, so no distance is lost.
                int dX = (int) sc.X;
                int dY = (int) sc.Y;


                errX += sc.X - Math.Sign(sc.X) * Math.Floor(Math.Abs(sc.X));
                errY += sc.Y - Math.Sign(sc.Y) * Math.Floor(Math.Abs(sc.Y));

                dX += (int) (Math.Sign(errX) * Math.Floor(Math.Abs(errX)));
                dY += (int) (Math.Sign(errY) * Math.Floor(Math.Abs(errY)));

                errX -= Math.Sign(errX) * (int) Math.Floor(Math.Abs(errX));
                errY -= Math.Sign(errY) * (int) Math.Floor(Math.Abs(errY));

                switch (dragMode)
                {
                    // Move shifts both corners by the same step, so the region keeps its size.
                    case DragMode.Move:
                        Cut_tl_.X += dX;
                        Cut_tl_.Y += dY;
                        Cut_br_.X += dX;
                        Cut_br_.Y += dY;
                        break;
                    // Each resize case changes only the coordinates its corner owns, limited to
                    // one axis when limitDrag says so; a step that would carry an edge past the
                    // opposite edge is taken back in full, so edges may meet but not cross.
                    // Bottom-left owns Cut_tl_.X and Cut_br_.Y.
                    case DragMode.ResizeBL:
                        switch (limitDrag)
                        {
                            case RegionCapture.LimitDrag.LeftRight:
                                // L/R
                                Cut_tl_.X += dX;
                                if (Cut_tl_.X > Cut_br.X)
                                {
                                    Cut_tl_.X -= dX;
                                }
                                break;
                            case RegionCapture.LimitDrag.TopBottom:
                                // T/B
                                Cut_br_.Y += dY;
                                if (Cut_br.Y < Cut_tl.Y)
                                {
                                    Cut_br_.Y -= dY;
                                }
                                break;
                            default:
                                Cut_tl_.X += dX;
                                Cut_br_.Y += dY;
                                if (Cut_tl_.X > Cut_br.X)
                                {
                                    Cut_tl_.X -= dX;
                                }
                                if (Cut_br.Y < Cut_tl.Y)
                                {
                                    Cut_br_.Y -= dY;
                                }
                                break;
                        }
                        break;
                    // Bottom-right owns Cut_br_.X and Cut_br_.Y.
                    case DragMode.ResizeBR:
                        switch (limitDrag)
                        {
                            case RegionCapture.LimitDrag.LeftRight:
                                // L/R
                                Cut_br_.X += dX;
                                if (Cut_br_.X < Cut_tl.X)
                                {
                                    Cut_br_.X -= dX;
                                }
                                break;
                            case RegionCapture.LimitDrag.TopBottom:
                                // T/B
                                Cut_br_.Y += dY;
                                if (Cut_br.Y < Cut_tl.Y)
                                {
                                    Cut_br_.Y -= dY;
                                }
                                break;
                            default:
                                Cut_br_.X += dX;
                                Cut_br_.Y += dY;
                                if (Cut_br_.X < Cut_tl_.X)
                                {
                                    Cut_br_.X -= dX;
                                }
                                if (Cut_br.Y < Cut_tl.Y)
                                {
                                    Cut_br_.Y -= dY;
                                }
                                break;
                        }
                        break;
                    // Top-left owns Cut_tl_.X and Cut_tl_.Y.
                    case DragMode.ResizeTL:
                        switch (limitDrag)
                        {
                            case RegionCapture.LimitDrag.LeftRight:
                                // L/R
                                Cut_tl_.X += dX;
                                if (Cut_tl_.X > Cut_br.X)
                                {
                                    Cut_tl_.X -= dX;
                                }
                                break;
                            case RegionCapture.LimitDrag.TopBottom:
                                // T/B
                                Cut_tl_.Y += dY;
                                if (Cut_tl_.Y > Cut_br.Y)
                                {
                                    Cut_tl_.Y -= dY;
                                }
                                break;
                            default:
                                Cut_tl_.X += dX;
                                Cut_tl_.Y += dY;
                                if (Cut_tl_.X > Cut_br.X)
                                {
                                    Cut_tl_.X -= dX;
                                }
                                if (Cut_tl_.Y > Cut_br.Y)
                                {
                                    Cut_tl_.Y -= dY;
                                }
                                break;
                        }
                        break;
                    // Top-right owns Cut_br_.X and Cut_tl_.Y.
                    case DragMode.ResizeTR:
                        switch (limitDrag)
                        {
                            case RegionCapture.LimitDrag.LeftRight:
                                // L/R
                                Cut_br_.X += dX;
                                if (Cut_br_.X < Cut_tl.X)
                                {
                                    Cut_br_.X -= dX;
                                }
                                break;
                            case RegionCapture.LimitDrag.TopBottom:
                                // T/B
                                Cut_tl_.Y += dY;
                                if (Cut_tl_.Y > Cut_br.Y)
                                {
                                    Cut_tl_.Y -= dY;
                                }
                                break;
                            default:
                                Cut_br_.X += dX;
                                Cut_tl_.Y += dY;
                                if (Cut_br_.X < Cut_tl.X)
                                {
                                    Cut_br_.X -= dX;
                                }
                                if (Cut_tl_.Y > Cut_br.Y)
                                {
                                    Cut_tl_.Y -= dY;
                                }
                                break;
                        }
                        break;
                }

                this.UpdatePreview();

                // The edit box sits 10 right of the region's left edge and just below its bottom,
                // pulled back to stay on screen: with Width 1920, box width 300 and Cut_tl.X 1800
                // the left is min(1800, 1620) + 10 = 1630; with Height 1080, box height 40 and
                // Cut_br.Y 1050 the top is min(1060, 1005) - 8 = 997.
                Canvas.SetLeft(boxEdit, Math.Min(Cut_tl.X, this.Width - boxEdit.ActualWidth) + 10);
                Canvas.SetTop(boxEdit, Math.Min(Cut_br.Y + 10, this.Height - boxEdit.ActualHeight - 35) - 8);
            }
        }

        /// <summary>
        /// Lays out the floating boxes for the current State. The four pre-recording states place
        /// boxEdit the same way DragMove does, hiding it while it moves; Recorded places boxSave
        /// instead; Save and Share leave both alone. boxDims is placed in every state.
        /// </summary>
        private void UpdateBoxes()
        {
            
            switch (State)
            {
                case RegionRecordState.Ready:
                    boxEdit.Visibility = Visibility.Hidden;
                    Canvas.SetLeft(boxEdit, Math.Min(Cut_tl.X, this.Width - boxEdit.ActualWidth) + 10);
                    Canvas.SetTop(boxEdit, Math.Min(Cut_br.Y + 10, this.Height - boxEdit.ActualHeight - 35) - 8);
                    boxEdit.Visibility = Visibility.Visible;
                    break;
                case RegionRecordState.Intermediate:
                    boxEdit.Visibility = Visibility.Hidden;
                    Canvas.SetLeft(boxEdit, Math.Min(Cut_tl.X, this.Width - boxEdit.ActualWidth) + 10);
                    Canvas.SetTop(boxEdit, Math.Min(Cut_br.Y + 10, this.Height - boxEdit.ActualHeight - 35) - 8);
                    boxEdit.Visibility = Visibility.Visible;
                    break;
                case RegionRecordState.Selected:
                    boxEdit.Visibility = Visibility.Hidden;
                    Canvas.SetLeft(boxEdit, Math.Min(Cut_tl.X, this.Width - boxEdit.ActualWidth) + 10);
                    Canvas.SetTop(boxEdit, Math.Min(Cut_br.Y + 10, this.Height - boxEdit.ActualHeight - 35) - 8);
                    boxEdit.Visibility = Visibility.Visible;
                    break;
                case RegionRecordState.Recording:
                    boxEdit.Visibility = Visibility.Hidden;
                    Canvas.SetLeft(boxEdit, Math.Min(Cut_tl.X, this.Width - boxEdit.ActualWidth) + 10);
                    Canvas.SetTop(boxEdit, Math.Min(Cut_br.Y + 10, this.Height - boxEdit.ActualHeight - 35) - 8);
                    boxEdit.Visibility = Visibility.Visible;
                    break;
                case RegionRecordState.Recorded:
                    boxSave.Visibility = Visibility.Hidden;

                    if (regionRecord)
                    {
                        // For region recordings the save box goes right of the dimensions box and
                        // about 50 above the region, its top kept between 15 and Height - 75: with
                        // Cut_tl.Y at 20, max(min(-30, ...), 5) + 10 gives 15.
                        Canvas.SetLeft(boxSave, Math.Min(Cut_tl.X + boxDims.ActualWidth + 8, this.Width - boxSave.ActualWidth - 35));
                        Canvas.SetTop(boxSave, Math.Max(Math.Min(Cut_tl.Y - 50, this.Height - 50 - 35), 5) + 10);
                    }
                    else if (fullScreenRecord)
                    {
                        // Full-screen recordings anchor the save box to the primary screen's
                        // 0-based bounds divided by scalingFactor, the same scaling
                        // PointToScreenCorrected applies.
                        var bounds = RectangleHelpers.GetPrimaryScreenBounds0Based();
                        var t_f_p = new Point(bounds.X / scalingFactor, bounds.Y / scalingFactor);

                        Canvas.SetLeft(boxSave, Math.Min(t_f_p.X, this.Width) + 10);
                        Canvas.SetTop(boxSave, Math.Max(Math.Min(t_f_p.Y - 50, this.Height - 50 - 35), 5) + 10);
                    }
                    else
                    {
                        Canvas.SetLeft(boxSave, Math.Min(Cut_tl.X, this.Width) + 10);
                        Canvas.SetTop(boxSave, Cut_tl.Y + 10);
                    }


                    boxSave.Visibility = Visibility.Visible;
                    break;
                case RegionRecordState.Save:
                    break;
                case RegionRecordState.Share:
                    break;
            }

            // boxDims sits just above the region, its top kept between 5 and Height minus its
            // height minus 35, and its left pulled back so its right side stays within Width.
            Canvas.SetLeft(boxDims, Math.Min(Cut_tl.X, this.Width - boxDims.ActualWidth));
            Canvas.SetTop(boxDims, Math.Max(Math.Min(Cut_tl.Y - boxDims.ActualHeight - 5, this.Height - boxDims.ActualHeight - 35), 5));
        }

        /// <summary>
        /// The first call only sets initialized, so the first release after the window opens has no
        /// effect. In Intermediate with resize buttons shown, a long enough selection is accepted,
        /// State advances by one enum step, the background is cleared and the edit box shown; a
        /// shorter one calls Revert. In Selected a release ends a drag or else goes to
        /// LMBPlaceFinish, as it does in Ready, Recording, Paused and Recorded.
        /// </summary>
        private void LMBUp(RoutedEventArgs e)
        {
            if (initialized)
            {
                if (State == RegionRecordState.Intermediate && showResizeButtons)
                {
                    // Example: corners (0,0) and (20,15) give a diagonal of 25, which is not
                    // longer than 25, so the selection is reverted.
                    if ((Cut_br - Cut_tl).Length > 25)
                    {
                        selectionMade = true;
                        State++;

                        if (e != null)
                            e.Handled = true;

                        this.Background = null;

                        Canvas.SetLeft(boxEdit, Math.Min(Cut_tl.X, this.Width - boxEdit.ActualWidth) + 10);
                        Canvas.SetTop(boxEdit, Math.Min(Cut_br.Y + 10, this.Height - boxEdit.ActualHeight - 35) - 8);
                        boxEdit.Visibility = Visibility.Visible;

                        dimsSeperator.Visibility = Visibility.Visible;
                        checkShowCursor.Visibility = Visibility.Visible;

                        Mouse.OverrideCursor = null;
                        UpdatePreview();

                        // With auto_record, the record button's click is raised in code, so
                        // recording starts through the same handler as a user click, provided
                        // State is not already Recording or Paused.
                        if (AppConfig.auto_record)
                        {
                            if (State != RegionRecordState.Recording && State != RegionRecordState.Paused)
                            {
                                btnRecord.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                            }
                        }
                    }
                    else
                    {
                        Revert();
                    }
                }
                else if (State == RegionRecordState.Selected)
                {
                    if (isDrag)
                    {
                        DragStop(null, e);
                    }
                    else
                    {
                        LMBPlaceFinish(e);
                    }
                }
                else if (State == RegionRecordState.Recording || State == RegionRecordState.Paused || State == RegionRecordState.Recorded || State == RegionRecordState.Ready)
                {
                    LMBPlaceFinish(e);
                }
            }

            initialized = true;
        }

        /// <summary>
        /// Ignored when already handled. In Ready a right-click closes the window; in Intermediate,
        /// Selected, Recording, Recorded and Paused it marks the event handled, clears the cursor
        /// override and calls Revert.
        /// </summary>
        private void RC_MouseRightUp(object sender, RoutedEventArgs e)
        {
            if (!e.Handled)
            {
                if (State == RegionRecordState.Ready)
                {
                    Mouse.OverrideCursor = null;
                    Close();
                }
                else if (State == RegionRecordState.Intermediate)
                {
                    e.Handled = true;
                    Mouse.OverrideCursor = null;
                    Revert();
                }
                else if (State == RegionRecordState.Selected)
                {
                    e.Handled = true;
                    Mouse.OverrideCursor = null;
                    Revert();
                }
                else if (State == RegionRecordState.Recording)
                {
                    e.Handled = true;
                    Mouse.OverrideCursor = null;
                    Revert();
                }
                else if (State == RegionRecordState.Recorded)
                {
                    e.Handled = true;
                    Mouse.OverrideCursor = null;
                    Revert();
                }
                else if (State == RegionRecordState.Paused)
                {
                    e.Handled = true;
                    Mouse.OverrideCursor = null;
                    Revert();
                }
            }
        }

        /// <summary>
        /// For each ShapeWrapper, ArrowShape and FreehandShape on cvsMain, disposes its Full member
        /// when present and then the shape itself; other children are skipped, and nothing is
        /// removed from the canvas.
        /// </summary>
        public void DisposeShapes()
        {
            foreach (var uiE in this.cvsMain.Children)
            {
                if (uiE is Controls.ShapeWrapper shpWrp)
                {
                    shpWrp.Full?.Dispose();
                    shpWrp.Dispose();
                }
                else if (uiE is Controls.ArrowShape arShpWrp)
                {
                    arShpWrp.Full?.Dispose();
                    arShpWrp.Dispose();
                }
                else if (uiE is Controls.FreehandShape frshShpWrp)
                {
                    frshShpWrp.Full?.Dispose();
                    frshShpWrp.Dispose();
                }
            }
        }

        /// <summary>
        /// Escape, when not handled, closes the window in Ready and calls Revert in Intermediate,
        /// Selected, Recording and Recorded, marking the event handled in those states.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (!e.Handled)
                {
                    if (State == RegionRecordState.Ready)
                    {
                        Close();
                    }
                    else if (State == RegionRecordState.Intermediate)
                    {
                        e.Handled = true;
                        Revert();
                    }
                    else if (State == RegionRecordState.Selected)
                    {
                        e.Handled = true;
                        Revert();
                    }
                    else if (State == RegionRecordState.Recording)
                    {
                        e.Handled = true;
                        Revert();
                    }
                    else if (State == RegionRecordState.Recorded)
                    {
                        e.Handled = true;
                        Revert();
                    }
                }
            }
        }

        /// <summary>
        /// Converts a window-relative point to coordinates whose origin is the virtual desktop's
        /// top-left, divided by scalingFactor. Example: with the virtual screen's left at -1920 and
        /// a screen X of 100, X becomes 2020, and with scalingFactor 1.25 it ends as 1616.
        /// </summary>
        public Point PointToScreenCorrected(Point point)
        {
            Point p = this.PointToScreen(point);
            p.X = p.X - System.Windows.Forms.SystemInformation.VirtualScreen.Left;
            p.Y = p.Y - System.Windows.Forms.SystemInformation.VirtualScreen.Top;
            p.X = p.X / scalingFactor;
            p.Y = p.Y / scalingFactor;

            return p;
        }
    }
}
