/*
 * Code-behind for a screen-region recording window's drawing toolbar, recording controls and a few
 * settings. Each tool button toggles a drawing mode: turning it on installs a factory delegate
 * (ShapeProvider, or ArrowShapeProvider for arrows) that builds a shape at the cursor's corrected
 * screen position from the shared baseImage, nextStep, colours and scaling fields. A tool counts
 * as active when its button's Foreground is the very highlightBrush instance. Placed shapes live
 * in cvsMain.Children, which the other handlers walk to refresh the background capture, renumber
 * step markers and show or hide per-shape tools. The Toggled property shows or collapses the whole
 * toolbar, and the delay and audio handlers write their values straight into AppConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DrataFen.Capture;
using DrataFen.Config;
using DrataFen.Drawings;
using DrataFen.Helpers;
using DrataFen.Windows.Controls;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using static DrataFen.Capture.CapUtil;

namespace DrataFen.Windows
{
    public partial class RegionRecordWindow : Window, IDisposable
    {
        #region Fields + Properties

        private void BtnStep_Click(object sender, RoutedEventArgs e)
        {
            // The test compares references, so a second click on an active tool (Foreground set to
            // highlightBrush below) turns it off; any other brush counts as inactive.
            // CleanShapeProv runs in both branches, so a newly chosen tool always starts after the
            // current one is cleared.
            if (btnStep.Foreground == highlightBrush)
            {
                CleanShapeProv();
                Mouse.OverrideCursor = null;
            }
            else
            {
                CleanShapeProv();
                // Shows the click-catching overlay so the next click on the canvas can invoke the
                // provider set below.
                clickableRect.Visibility = Visibility.Visible;
                // The delegate is only stored here and runs later, so the cursor position,
                // nextStep and the colours are read when the shape is placed, not when the button
                // is clicked.
                ShapeProvider = delegate ()
                {
                    var p = PointToScreenCorrected(Mouse.GetPosition(this));
                    var shape = new ShapeWrapper(
                        baseImage,
                         new System.Drawing.Point((int)p.X, (int)p.Y),
                        AnnotateUtil.genStepDrawingShape(
                            nextStep++,
                            bgCol,
                            fgCol
                        ),
                         false, null, false, bigX, differentScalingFactors, scalingFactor, false, !checkShowDrawingOptions.IsChecked.Value
                    );
                    System.Drawing.Point dif = new System.Drawing.Point();
                    // The shape is centred on the cursor. At scale 1 with p=(100,100) and a 30x30
                    // rect, dif=(100-15, 100-15)=(85,85). At scalingFactor 2 with a 40-wide rect,
                    // X=100-(40/2)/2+2*2=94, so the size is divided by the factor and a small
                    // factor-based offset is added. The int cast truncates before Convert.ToInt32.
                    if (scalingFactor != 1)
                    {
                        dif = new System.Drawing.Point(Convert.ToInt32((int)(p.X - (shape.GetShapeRect().Width / scalingFactor) / 2 + 2 * scalingFactor)), Convert.ToInt32((int)(p.Y - (shape.GetShapeRect().Height / scalingFactor) / 2 + 2 * scalingFactor)));
                    }
                    else
                    {
                        dif = new System.Drawing.Point(Convert.ToInt32((int)(p.X - shape.GetShapeRect().Width / 2)), Convert.ToInt32((int)(p.Y - (shape.GetShapeRect().Height / 2))));
                    }
                    shape.Update(dif, false);
                    return shape;
                };
                btnStep.Foreground = highlightBrush;
            }
        }

        private void BtnArrow_Click(object sender, RoutedEventArgs e)
        {
            if (btnArrow.Foreground == highlightBrush)
            {
                CleanShapeProv();
                Mouse.OverrideCursor = null;
            }
            else
            {
                CleanShapeProv();
                clickableRect.Visibility = Visibility.Visible;
                // Arrows use their own provider slot rather than ShapeProvider, and they are built
                // without the later centring step used for step markers.
                ArrowShapeProvider = delegate ()
                {
                    var p = PointToScreenCorrected(Mouse.GetPosition(this));
                    var arrow = new ArrowShape(
                        baseImage,
                        new System.Drawing.Point((int)p.X, (int)p.Y),
                        AnnotateUtil.genArrowDrawingShape(LineWidths[CurrentLineWidthIdx], fgCol, bgCol, cvsMain.Children.OfType<ArrowShape>().LastOrDefault()),
                         true, null, true, bigX, differentScalingFactors, scalingFactor, false, !checkShowDrawingOptions.IsChecked.Value);
                    return arrow;
                };
                btnArrow.Foreground = highlightBrush;
            }
        }

        private void BtnText_Click(object sender, RoutedEventArgs e)
        {
            if (btnText.Foreground == highlightBrush)
            {
                CleanShapeProv();
                Mouse.OverrideCursor = null;
            }
            else
            {
                CleanShapeProv();
                clickableRect.Visibility = Visibility.Visible;
                ShapeProvider = delegate ()
                {
                    var p = PointToScreenCorrected(Mouse.GetPosition(this));
                    var shape = new ShapeWrapper(
                        baseImage,
                         new System.Drawing.Point((int)p.X, (int)p.Y),
                        AnnotateUtil.genTextDrawingShape("aaa", FontFamilies.Where(x => x.Name == AppConfig.defaultFontName).FirstOrDefault()),
                         false,
                         null, false, bigX, differentScalingFactors, scalingFactor, false, !checkShowDrawingOptions.IsChecked.Value);
                    // Two passes: the first Update lays the shape out at p so getTopLeft can
                    // report its offset, and the second moves it back by that offset. For example,
                    // p=(200,150) and offset (10,5) give a final position of (190,145).
                    shape.Update(false);
                    var (deltaX, deltaY) = shape.getTopLeft();
                    shape.Update(new System.Drawing.Point((int)p.X - deltaX, (int)p.Y - deltaY), false);
                    return shape;
                };
                btnText.Foreground = highlightBrush;
            }
        }

        private void BtnPixelate_Click(object sender, RoutedEventArgs e)
        {
            if (btnPixelate.Foreground == highlightBrush)
            {
                CleanShapeProv();
                Mouse.OverrideCursor = null;
            }
            else
            {
                CleanShapeProv();
                clickableRect.Visibility = Visibility.Visible;
                ShapeProvider = delegate ()
                {
                    var p = PointToScreenCorrected(Mouse.GetPosition(this));
                    // Pixelate, blur and highlight shapes are created at the raw cursor point with
                    // no repositioning, unlike step and text shapes.
                    var shape = new ShapeWrapper(
                        baseImage,
                         new System.Drawing.Point((int)p.X, (int)p.Y),
                        AnnotateUtil.genPixelateEffectShape(),
                         true, null, false, bigX, differentScalingFactors, scalingFactor, false, !checkShowDrawingOptions.IsChecked.Value);
                    return shape;
                };
                btnPixelate.Foreground = highlightBrush;
            }
        }

        private void BtnBlur_Click(object sender, RoutedEventArgs e)
        {
            if (btnBlur.Foreground == highlightBrush)
            {
                CleanShapeProv();
                Mouse.OverrideCursor = null;
            }
            else
            {
                CleanShapeProv();
                clickableRect.Visibility = Visibility.Visible;
                ShapeProvider = delegate ()
                {
                    var p = PointToScreenCorrected(Mouse.GetPosition(this));
                    var shape = new ShapeWrapper(
                        baseImage,
                         new System.Drawing.Point((int)p.X, (int)p.Y),
                        AnnotateUtil.getBlurEffectShape(), true, null, false, bigX, differentScalingFactors, scalingFactor, false, !checkShowDrawingOptions.IsChecked.Value);
                    return shape;
                };
                btnBlur.Foreground = highlightBrush;
            }
        }

        private void btnFilledSquare_Click(object sender, RoutedEventArgs e)
        {
            if (btnFilledSquare.Foreground == highlightBrush)
            {
                CleanShapeProv();
                Mouse.OverrideCursor = null;
            }
            else
            {
                CleanShapeProv();
                clickableRect.Visibility = Visibility.Visible;
                ShapeProvider = delegate ()
                {
                    var p = PointToScreenCorrected(Mouse.GetPosition(this));
                    var shape = new ShapeWrapper(
                        baseImage,
                         new System.Drawing.Point((int)p.X, (int)p.Y),
                        AnnotateUtil.genSolidRectangleDrawingShape
                        (
                            bgCol,
                            cvsMain.Children.OfType<ShapeWrapper>().LastOrDefault(x => x.Shape is SolidRectangleDrawingShape)
                        ),
                        true,
                        null,
                        false,
                        bigX,
                        differentScalingFactors,
                        scalingFactor,
                        false,
                        !checkShowDrawingOptions.IsChecked.Value);
                    return shape;
                };
                btnFilledSquare.Foreground = highlightBrush;
            }
        }

        private void BtnHighlight_Click(object sender, RoutedEventArgs e)
        {
            if (btnHighlight.Foreground == highlightBrush)
            {
                CleanShapeProv();
                Mouse.OverrideCursor = null;
            }
            else
            {
                CleanShapeProv();
                clickableRect.Visibility = Visibility.Visible;

                ShapeProvider = delegate ()
                {
                    var p = PointToScreenCorrected(Mouse.GetPosition(this));
                    var shape = new ShapeWrapper(
                        baseImage,
                         new System.Drawing.Point((int)p.X, (int)p.Y),
                        AnnotateUtil.genHighlightEffectShape()
                         , true, null, false, bigX, differentScalingFactors, scalingFactor, false, !checkShowDrawingOptions.IsChecked.Value);

                    return shape;
                };
                btnHighlight.Foreground = highlightBrush;
            }
        }

        private void btnTextWithArrow_Click(object sender, RoutedEventArgs e)
        {
            // This combined tool is shown by three elements; only textArrow1 is read to decide
            // whether it is active, while all three are highlighted when it is switched on.
            if (textArrow1.Foreground == highlightBrush)
            {
                CleanShapeProv();
                Mouse.OverrideCursor = null;
            }
            else
            {
                CleanShapeProv();
                clickableRect.Visibility = Visibility.Visible;
                ShapeProvider = delegate ()
                {
                    var p = PointToScreenCorrected(Mouse.GetPosition(this));
                    var shape = new ShapeWrapper(
                        baseImage,
                         new System.Drawing.Point((int)p.X, (int)p.Y),
                        AnnotateUtil.genTextDrawingWithArrowShape("aaa", FontFamilies.Where(x => x.Name == AppConfig.defaultFontName).FirstOrDefault()),
                         false,
                         null, false, bigX, differentScalingFactors, scalingFactor, false, !checkShowDrawingOptions.IsChecked.Value);
                    shape.Update(false);
                    var (deltaX, deltaY) = shape.getTopLeft();
                    shape.Update(new System.Drawing.Point((int)p.X - deltaX, (int)p.Y - deltaY), false);
                    return shape;
                };
                textArrow1.Foreground = highlightBrush;
                textArrow2.Foreground = highlightBrush;
                textArrow3.Foreground = highlightBrush;
            }
        }

        /// <summary>
        /// Setting this property does not check the old value, so assigning the same value again
        /// simply redoes every visibility change.
        /// </summary>
        public bool Toggled
        {
            get { return toggled; }
            set
            {
                toggled = value;
                // Collapses the recording buttons, hotkey buttons, every tool group with its
                // separator rect, the delay stack and the timer, and switches the toggle button to
                // the edit icon.
                if (value == false)
                {
                    // we toggle off
                    btnPause.Visibility = Visibility.Collapsed;
                    btnRecord.Visibility = Visibility.Collapsed;
                    btnStop.Visibility = Visibility.Collapsed;
                    btncancelgoback.Visibility = Visibility.Collapsed;
                    btnPauseRecordingHotKey.Visibility = Visibility.Collapsed;
                    btnEditRecordHotKey.Visibility = Visibility.Collapsed;
                    btnEditStopRecordHotKey.Visibility = Visibility.Collapsed;
                    btnShowHideToolsHotKey.Visibility = Visibility.Collapsed;

                    btnFilledSquare.Visibility = Visibility.Collapsed;

                    rect1.Visibility = Visibility.Collapsed;
                    btnUndoAll.Visibility = Visibility.Collapsed;
                    btnReset.Visibility = Visibility.Collapsed;

                    rect2.Visibility = Visibility.Collapsed;
                    btnStep.Visibility = Visibility.Collapsed;
                    btnBox.Visibility = Visibility.Collapsed;
                    btnArrow.Visibility = Visibility.Collapsed;

                    rect3.Visibility = Visibility.Collapsed;
                    btnText.Visibility = Visibility.Collapsed;
                    btnTextWithArrow.Visibility = Visibility.Collapsed;

                    rect4.Visibility = Visibility.Collapsed;
                    btnHighlight.Visibility = Visibility.Collapsed;
                    btnPixelate.Visibility = Visibility.Collapsed;
                    btnBlur.Visibility = Visibility.Collapsed;

                    rect5.Visibility = Visibility.Collapsed;
                    btnFreeHand.Visibility = Visibility.Collapsed;
                    btnDeleteFreeHand.Visibility = Visibility.Collapsed;

                    recordDelayStack.Visibility = Visibility.Collapsed;
                    btnRevert.Visibility = Visibility.Collapsed;
                    btnRecord.Visibility = Visibility.Collapsed;
                    btnEditRecordHotKey.Visibility = Visibility.Collapsed;

                    sep.Visibility = Visibility.Collapsed;
                    recttoggle.Visibility = Visibility.Collapsed;
                    settingsSeperator.Visibility = Visibility.Collapsed;
                    btnRecordSeperator.Visibility = Visibility.Collapsed;
                    toggleStack.Opacity = 1;
                    btnRestart.Visibility = Visibility.Collapsed;
                    recordTimerDuration.Visibility = Visibility.Collapsed;
                    RecordTimer.Visibility = Visibility.Collapsed;

                    // A new icon object is created on every toggle, and the icon kind tells the
                    // user which way the next click will go.
                    btnToggleEdit.Content = new PackIconMaterial() { Kind = PackIconMaterialKind.TooltipEdit, Width = 23, Height = 23 };
                }
                else
                {
                    // Pause and its hotkey button appear only when the config allows stopping and
                    // restarting a recording.
                    if (AppConfig.allow_stop_start_recording)
                    {
                        btnPause.Visibility = Visibility.Visible;
                        btnPauseRecordingHotKey.Visibility = Visibility.Visible;
                    }
                    // The timer and its duration appear only while State is Recording, not before
                    // recording starts and not after it ends.
                    if (State == RegionRecordState.Recording)
                    {
                        recordTimerDuration.Visibility = Visibility.Visible;
                        RecordTimer.Visibility = Visibility.Visible;
                    }
                    btnEditStopRecordHotKey.Visibility = Visibility.Visible;
                    btnRecord.Visibility = Visibility.Visible;
                    btnStop.Visibility = Visibility.Visible;
                    btncancelgoback.Visibility = Visibility.Visible;
                    btnToggleEdit.Content = new PackIconMaterial() { Kind = PackIconMaterialKind.TooltipRemove, Width = 23, Height = 23 };
                    toggleStack.Opacity = 1;
                    btnEditRecordHotKey.Visibility = Visibility.Visible;
                    btnShowHideToolsHotKey.Visibility = Visibility.Visible;

                    // The filled-square tool stays collapsed in both branches, so turning the
                    // toolbar on never shows it.
                    btnFilledSquare.Visibility = Visibility.Collapsed;
                    btnRecordSeperator.Visibility = Visibility.Visible;
                    settingsSeperator.Visibility = Visibility.Visible;
                    btnRevert.Visibility = Visibility.Visible;
                    btnRecord.Visibility = Visibility.Visible;
                    btnEditRecordHotKey.Visibility = Visibility.Visible;

                    rect1.Visibility = Visibility.Visible;
                    btnUndoAll.Visibility = Visibility.Visible;
                    btnReset.Visibility = Visibility.Visible;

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

                    rect5.Visibility = Visibility.Visible;
                    btnFreeHand.Visibility = Visibility.Visible;

                    sep.Visibility = Visibility.Visible;

                    // The countdown delay can be set only before recording, so its stack stays
                    // hidden in the Recording and Recorded states.
                    if (State != RegionRecordState.Recording && State != RegionRecordState.Recorded)
                    {
                        recordDelayStack.Visibility = Visibility.Visible;
                    }
                    // The delete-freehand button appears only when at least one freehand canvas on
                    // cvsMain holds strokes. Empty freehand shapes do not count.
                    if (cvsMain.Children.OfType<FreehandShape>().Where(x => x.drawingCanvas.Strokes.Any()).Count() == 0)
                    {
                        btnDeleteFreeHand.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btnDeleteFreeHand.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        private void btnToggleTools_Click(object sender, RoutedEventArgs e)
        {
            ToggleTools();
        }

        public void ToggleTools()
        {
            Toggled = !Toggled;
        }

        /// <summary>
        /// Refreshes the background capture and reports whether a click may place a new shape. It
        /// returns false while any shape's tools are open or under the mouse, so a click meant for
        /// those tools does not also create a shape.
        /// </summary>
        private bool CheckIfAllowedPlacement()
        {
            // The old capture is disposed before the new one is taken, which is why every effect
            // shape is pointed at the new baseImage in the loop below.
            baseImage.Dispose();
            baseImage = TakeFullScreen();
            // The loop runs to the end, so every effect shape gets the new image even when an
            // earlier shape blocks the placement.
            bool allowed = true;
            foreach (var item in cvsMain.Children)
            {
                if (item is ShapeWrapper)
                {
                    var item2 = item as ShapeWrapper;
                    if (item2.Shape is BaseEffectShape)
                    {
                        item2.Full = baseImage;
                    }

                    // For wrapped shapes, placement is blocked by visible colour tabs, the mouse
                    // over the delete button, or an open line-colour popup.
                    if (item2.colorsTabs.Visibility != Visibility.Collapsed || item2.disposeButton.IsMouseDirectlyOver || item2.disposeButton.IsMouseOver || item2.rectangleLineColor2.IsOpen)
                    {
                        allowed = false;
                    }
                }
                else if (item is ArrowShape)
                {
                    var item2 = item as ArrowShape;
                    // Arrows with hidden tools are skipped, so their action bar cannot block
                    // placement.
                    if (!item2.hideTools)
                    {
                        if (item2.ArrowActions.IsMouseDirectlyOver || item2.ArrowActions.IsMouseOver || item2.ArrowActions.lineColor.IsOpen)
                        {
                            allowed = false;
                        }
                    }
                }
            }
            return allowed;
        }


        /// <summary>
        /// Closes gaps in the step numbering and resets nextStep. Shapes are sorted by Number
        /// (OrderBy is stable, so ties keep canvas order). Each number larger than the last kept
        /// one becomes that number plus 1, and any other number is left alone. For example, 2,5,5,9
        /// become 1,2,3,4 and nextStep becomes 5, while 1,1 stay 1,1. With no step shapes, nextStep
        /// becomes 1.
        /// </summary>
        private void fixCounterButtons_Click(object sender, RoutedEventArgs e)
        {
            var items = new List<Tuple<StepDrawingShape, ShapeWrapper>>();
            foreach (var item in cvsMain.Children)
            {
                if (item is ShapeWrapper)
                {
                    var item2 = item as ShapeWrapper;
                    if (item2.Shape is StepDrawingShape)
                    {
                        var item3 = item2.Shape as StepDrawingShape;
                        items.Add(new Tuple<StepDrawingShape, ShapeWrapper>(item3, item2));
                    }
                }
            }
            int nextNumber = 0;
            foreach (var item in items.OrderBy(x => x.Item1.Number))
            {
                if (item.Item1.Number > nextNumber)
                {
                    item.Item1.Number = nextNumber + 1;
                }
                // Each step shape is redrawn, even when its number did not change.
                item.Item2.Update(false);
                nextNumber = item.Item1.Number;
            }
            nextStep = nextNumber + 1;
        }


        private void checkShowDrawingOptions_Checked(object sender, RoutedEventArgs e)
        {
            // The choice is stored in AppConfig, and every tool provider reads the checkbox when
            // it builds a shape, so new shapes follow the same setting.
            AppConfig.show_drawing_options_for_recording = true;
            foreach (var item in cvsMain.Children)
            {
                if (item is ShapeWrapper)
                {
                    var item2 = item as ShapeWrapper;
                    item2.hideTools = false;
                    item2.disposeButton.Visibility = Visibility.Visible;
                    item2.ShowHideResizeTools(true);
                }
                else if (item is ArrowShape)
                {
                    var item2 = item as ArrowShape;
                    item2.hideTools = false;
                    item2.ShowHideResizeTools(true);
                    // An arrow's action bar is created on first use. Its delete, update and
                    // add-textbox events are wired to the arrow's own handlers before PlaceActions
                    // positions it.
                    if (item2.ArrowActions == null)
                    {
                        item2.ArrowActions = new ArrowActions(item2.Shape, item2.ToolBarHiddenManually);
                        item2.ArrowActions.deleted += item2.ArrowActions_deleted;
                        item2.ArrowActions.updated += item2.ArrowActions_updated;
                        item2.ArrowActions.addTextboxBelow += item2.ArrowActions_addTextboxBelow;
                        item2.PlaceActions();
                    }
                    else
                        item2.ArrowActions.Visibility = Visibility.Visible;
                }
            }
        }


        private void checkShowDrawingOptions_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hides the delete buttons, action bars and resize handles on every existing shape and
            // stores the choice for new ones.
            AppConfig.show_drawing_options_for_recording = false;
            foreach (var item in cvsMain.Children)
            {
                if (item is ShapeWrapper)
                {
                    var item2 = item as ShapeWrapper;
                    item2.hideTools = true;
                    item2.disposeButton.Visibility = Visibility.Collapsed;
                    item2.ShowHideResizeTools(false);
                }
                else if (item is ArrowShape)
                {
                    var item2 = item as ArrowShape;
                    item2.hideTools = true;
                    item2.ArrowActions.Visibility = Visibility.Collapsed;
                    item2.ShowHideResizeTools(false);
                }
            }
        }

        private void recMinus_Click(object sender, RoutedEventArgs e)
        {
            // The delay only steps in ones and stops at exactly 0. The recPlus handler below stops
            // at exactly 10.
            if (AppConfig.rec_delay != 0)
            {
                AppConfig.rec_delay--;
                // Pushes the changed AppConfig value into the NumericUpDown through its binding,
                // so the displayed delay matches the stored one.
                recDelaySlider.GetBindingExpression(NumericUpDown.ValueProperty).UpdateTarget();
            }
        }

        private void recPlus_Click(object sender, RoutedEventArgs e)
        {
            if (AppConfig.rec_delay != 10)
            {
                AppConfig.rec_delay++;
                recDelaySlider.GetBindingExpression(NumericUpDown.ValueProperty).UpdateTarget();
            }
        }

        private void xDim_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any input chunk that contains a non-digit is rejected whole. Marking the event
            // handled stops the text from being inserted into the box.
            Regex regex = new Regex("[^0-9]+");
            if (regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        private void btnQualityOptions_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnWithInputAudio_Click(object sender, RoutedEventArgs e)
        {
            // This handler serves both Checked and Unchecked. The IsInitialized guard ignores
            // events raised while the control is still being built.
            var cb = sender as CheckBox;
            if (cb != null && cb.IsInitialized)
            {
                //the first time enabling the checkbox but there are no audio devices
                if (!recordInputAudio && !App.AudioDevices.Any() && cb.IsChecked.Value)
                {
                    App.AudioDevices = DirectShowHelper.GetAudioDevices().Where(x => !x.Contains("virtual-audio-capturer")).ToList();
                    audioInputs.ItemsSource = App.AudioDevices;
                    audioInputs.SelectedItem = App.AudioDevices.FirstOrDefault();
                    if (!App.AudioDevices.Any())
                    {
                        System.Windows.MessageBox.Show("No audio inputs found!", "Cannot enable audio input recording");
                        // The handlers are detached so that resetting IsChecked does not run this
                        // method again, and they are reattached once the state is reset.
                        checkRecordInputAudio.Checked -= btnWithInputAudio_Click;
                        checkRecordInputAudio.Unchecked -= btnWithInputAudio_Click;
                        checkRecordInputAudio.IsChecked = false;
                        recordInputAudio = false;
                        AppConfig.record_input_audio = false;
                        audioInputs.Visibility = Visibility.Collapsed;
                        checkRecordInputAudio.Checked += btnWithInputAudio_Click;
                        checkRecordInputAudio.Unchecked += btnWithInputAudio_Click;
                        return;
                    }
                }
                // The new state comes from flipping recordInputAudio, not from the checkbox's
                // IsChecked, so the field and the checkbox must stay in step. The value is copied
                // to AppConfig and the device picker is shown or hidden to match.
                if (recordInputAudio)
                {
                    recordInputAudio = false;
                    AppConfig.record_input_audio = false;
                    audioInputs.Visibility = Visibility.Collapsed;
                }
                else
                {
                    recordInputAudio = true;
                    AppConfig.record_input_audio = true;
                    audioInputs.Visibility = Visibility.Visible;
                }
                // The recording icon is refreshed after each successful change, but not on the
                // early return when no device was found.
                SetRecordingIcon();
            }
        }
        #endregion
    }
}
