/*
 * Handles the recording window's option controls: toggling audio output capture, output scaling,
 * cursor and click display, and the input and output volume sliders, each written through to
 * AppConfig. Hotkey buttons open a RecordingHotKeys editor in a Telerik callout anchored under the
 * clicked button. CleanShapeProv resets the active drawing tool and the toolbar highlight. The two
 * popup send handlers move the window from Recorded into a final state and close it. Enabling
 * audio may run regsvr32 elevated and then re-probe capture support through DirectShowHelper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using DrataFen.Config;
using DrataFen.Drawings;
using DrataFen.Helpers;
using DrataFen.Hotkey;
using DrataFen.Windows.Childwindows;
using DrataFen.Windows.Controls;
using Telerik.Windows.Controls;
using Solvivia.SiliconCore.TeamsIntegration;
using Application = System.Windows.Application;
using Canvas = System.Windows.Controls.Canvas;
using Color = System.Windows.Media.Color;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using ZALSAVEX.CallApplication.OutlookAddin.Models;
using System.Net.Http;

namespace DrataFen.Windows
{
	/// <summary>
	/// Interaction logic for RegionRecordWindow.xaml
	/// </summary>
	public partial class RegionRecordWindow : Window, IDisposable
	{
		/// <summary>
		/// Wired to both Checked and Unchecked. If audio capture is unavailable and the config flag
		/// is off, it tries to register the capture DLL and re-checks support. Otherwise it flips
		/// recordAudio and the config flag together.
		/// </summary>
		private void btnWithAudio_Click(object sender, RoutedEventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;

			if (checkBox != null)
			{
				// Ignores events raised before the checkbox has finished initializing.
				if (checkBox.IsInitialized)
				{
					// The setup branch runs only when both App.CanRecordAudio and
					// AppConfig.record_audio are false. If either is true, the plain toggle in the
					// else branch runs instead.
					if (!App.CanRecordAudio
						&& !AppConfig.record_audio)
					{
						string VacPath = "";
						// The DLL is looked for in a folder under the user's local application
						// data, and the x64 or 32-bit file is picked by OS bitness.
						string VacPathInstall = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Belrono\\Belrono Capture Tool\\";

						if (Environment.Is64BitOperatingSystem)
							VacPath = System.IO.Path.Combine(VacPathInstall, "virtual-audio-capturer-x64.dll");
						else
							VacPath = System.IO.Path.Combine(VacPathInstall, "virtual-audio-capturer.dll");

						// If the DLL is missing, the user is told and the checkbox and both flags
						// are forced back to off.
						if (!System.IO.File.Exists(VacPath))
						{
							MessageBox.Show("Some files are missing from your installation. Please uninstall the capture tool and install the latest version!", "Cannot enable audio output recording!");

							// Both handlers are detached before IsChecked is set to false, so the
							// reset does not re-enter this method through Unchecked. They are
							// reattached afterwards.
							checkRecordAudio.Checked -= new RoutedEventHandler(btnWithAudio_Click);
							checkRecordAudio.Unchecked -= new RoutedEventHandler(btnWithAudio_Click);
							checkRecordAudio.IsChecked = false;
							AppConfig.record_audio = false;
							recordAudio = false;
							checkRecordAudio.Checked += new RoutedEventHandler(btnWithAudio_Click);
							checkRecordAudio.Unchecked += new RoutedEventHandler(btnWithAudio_Click);								
							return;
						}

						// Any failure to start regsvr32 is swallowed, such as the user declining
						// the elevation prompt. The capability probe below decides the outcome
						// either way.
						try
						{
							ProcessStartInfo startInfo = new ProcessStartInfo();
							// The "runas" verb with UseShellExecute requests elevation, and /s
							// suppresses regsvr32's own dialogs. WaitForExit makes registration
							// finish before the probe runs.
							startInfo.UseShellExecute = true;
							startInfo.WorkingDirectory = Environment.CurrentDirectory;
							startInfo.FileName = "regsvr32.exe";
							startInfo.Arguments = "/s \"" + VacPath + "\"";
							startInfo.Verb = "runas";

							using (Process process = new Process())
							{
								process.StartInfo = startInfo;
								process.Start();
								process.WaitForExit();
							}
						}
						catch (Exception exc)
						{
						}

						// Re-probes support and caches the result in App.CanRecordAudio. Once it
						// is true, later clicks take the simple toggle path.
						App.CanRecordAudio = DirectShowHelper.CheckIfCanRecordAudio();

						if (App.CanRecordAudio)
						{
							AppConfig.record_audio = true;
							recordAudio = true;
							SetRecordingIcon();
						}
						else
						{
							// If registration did not make capture possible, it uses the same
							// handler-safe revert as the missing-file case.
							MessageBox.Show("Please reinstall the capture tool and try again.", "Cannot enable audio output recording!");

							checkRecordAudio.Checked -= new RoutedEventHandler(btnWithAudio_Click);
							checkRecordAudio.Unchecked -= new RoutedEventHandler(btnWithAudio_Click);
							checkRecordAudio.IsChecked = false;
							AppConfig.record_audio = false;
							recordAudio = false;
							checkRecordAudio.Checked += new RoutedEventHandler(btnWithAudio_Click);
							checkRecordAudio.Unchecked += new RoutedEventHandler(btnWithAudio_Click);
						}
					}
					else
					{
						// Flips the field rather than reading IsChecked, so it depends on
						// recordAudio staying in step with the checkbox.
						recordAudio = !recordAudio;
						AppConfig.record_audio = recordAudio;
						SetRecordingIcon();
					}
				}
			}
		}

		/// <summary>
		/// Shows the output resolution panel and persists the scaling flag. The Unchecked handler
		/// below does the reverse.
		/// </summary>
		private void checkScaleOutPut_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				outputRes.Visibility = Visibility.Visible;
				AppConfig.scale_recordings = true;
			}
			catch (Exception exc)
			{ }
		}

		private void checkScaleOutPut_Unchecked(object sender, RoutedEventArgs e)
		{
			try
			{
				outputRes.Visibility = Visibility.Collapsed;
				AppConfig.scale_recordings = false;
			}
			catch (Exception exc)
			{ }
		}

		private void checkHideToolboxes_Checked(object sender, RoutedEventArgs e)
		{ }

		private void checkHideToolboxes_Unchecked(object sender, RoutedEventArgs e)
		{ }

		/// <summary>
		/// Opens the hotkey editor without a specific hotkey type. The radcallout field is
		/// overwritten on each open, so it always refers to the latest callout.
		/// </summary>
		private void btnSettings_Click(object sender, RoutedEventArgs e)
		{
			RecordingHotKeys RecordingHotKeysWindow = new RecordingHotKeys(this);

			radcallout = new RadCallout()
			{
				Background = System.Windows.Media.Brushes.Transparent,
				BorderBrush = System.Windows.Media.Brushes.Transparent,
				BorderThickness = new Thickness(1),
				Content = RecordingHotKeysWindow,
				ArrowType = CalloutArrowType.Triangle
			};

			CalloutPopupSettings settings = new CalloutPopupSettings()
			{
				Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
				ShowAnimationDuration = 0.1,
				CloseAnimationDuration = 0.1,
				MoveWithPlacementTargetParentWindow = true,
				AutoCenter = true,
				ShowAnimationType = CalloutAnimation.FadeMoveAndScale,
				CloseAnimationType = CalloutAnimation.FadeMoveAndScale,
				AutoClose = false
			};

			CalloutPopupService.Show(radcallout, (System.Windows.FrameworkElement)(btnSettings), settings);
		}

		/// <summary>
		/// Uses the same callout setup as the settings button, but for one hotkey type. The three
		/// handlers after it differ only in HotkeyType and in the button used as anchor.
		/// </summary>
		private void btnEditStopRecordHotKey_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			RecordingHotKeys RecordingHotKeysWindow = new RecordingHotKeys(HotkeyType.StopRecordingHotKeyType, this);

			radcallout = new RadCallout()
			{
				Background = System.Windows.Media.Brushes.Transparent,
				BorderBrush = System.Windows.Media.Brushes.Transparent,
				BorderThickness = new Thickness(1),
				Content = RecordingHotKeysWindow,
				ArrowType = CalloutArrowType.Triangle
			};

			CalloutPopupSettings settings = new CalloutPopupSettings()
			{
				Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
				ShowAnimationDuration = 0.1,
				CloseAnimationDuration = 0.1,
				MoveWithPlacementTargetParentWindow = true,
				AutoCenter = true,
				ShowAnimationType = CalloutAnimation.FadeMoveAndScale,
				CloseAnimationType = CalloutAnimation.FadeMoveAndScale,
				AutoClose = false
			};

			CalloutPopupService.Show(radcallout, (System.Windows.FrameworkElement)(btnEditStopRecordHotKey), settings);
		}

		private void btnEditRecordHotKey_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			RecordingHotKeys RecordingHotKeysWindow = new RecordingHotKeys(HotkeyType.RecordingHotKeyType, this);

			radcallout = new RadCallout()
			{
				Background = System.Windows.Media.Brushes.Transparent,
				BorderBrush = System.Windows.Media.Brushes.Transparent,
				BorderThickness = new Thickness(1),
				Content = RecordingHotKeysWindow,
				ArrowType = CalloutArrowType.Triangle
			};

			CalloutPopupSettings settings = new CalloutPopupSettings()
			{
				Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
				ShowAnimationDuration = 0.1,
				CloseAnimationDuration = 0.1,
				MoveWithPlacementTargetParentWindow = true,
				AutoCenter = true,
				ShowAnimationType = CalloutAnimation.FadeMoveAndScale,
				CloseAnimationType = CalloutAnimation.FadeMoveAndScale,
				AutoClose = false
			};

			CalloutPopupService.Show(radcallout, (System.Windows.FrameworkElement)(btnEditRecordHotKey), settings);
		}

		private void btnShowHideToolsHotKey_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			RecordingHotKeys RecordingHotKeysWindow = new RecordingHotKeys(HotkeyType.ShowHideHotKeyType, this);

			radcallout = new RadCallout()
			{
				Background = System.Windows.Media.Brushes.Transparent,
				BorderBrush = System.Windows.Media.Brushes.Transparent,
				BorderThickness = new Thickness(1),
				Content = RecordingHotKeysWindow,
				ArrowType = CalloutArrowType.Triangle
			};

			CalloutPopupSettings settings = new CalloutPopupSettings()
			{
				Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
				ShowAnimationDuration = 0.1,
				CloseAnimationDuration = 0.1,
				MoveWithPlacementTargetParentWindow = true,
				AutoCenter = true,
				ShowAnimationType = CalloutAnimation.FadeMoveAndScale,
				CloseAnimationType = CalloutAnimation.FadeMoveAndScale,
				AutoClose = false
			};

			CalloutPopupService.Show(radcallout, (System.Windows.FrameworkElement)(btnShowHideToolsHotKey), settings);
		}

		private void btnPauseRecordingHotKey_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			RecordingHotKeys RecordingHotKeysWindow = new RecordingHotKeys(HotkeyType.PauseRecordingHotKeyType, this);

			radcallout = new RadCallout()
			{
				Background = System.Windows.Media.Brushes.Transparent,
				BorderBrush = System.Windows.Media.Brushes.Transparent,
				BorderThickness = new Thickness(1),
				Content = RecordingHotKeysWindow,
				ArrowType = CalloutArrowType.Triangle
			};

			CalloutPopupSettings settings = new CalloutPopupSettings()
			{
				Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
				ShowAnimationDuration = 0.1,
				CloseAnimationDuration = 0.1,
				MoveWithPlacementTargetParentWindow = true,
				AutoCenter = true,
				ShowAnimationType = CalloutAnimation.FadeMoveAndScale,
				CloseAnimationType = CalloutAnimation.FadeMoveAndScale,
				AutoClose = false
			};

			CalloutPopupService.Show(radcallout, (System.Windows.FrameworkElement)(btnPauseRecordingHotKey), settings);
		}

		private void checkShowCursor_Checked(object sender, RoutedEventArgs e)
		{ AppConfig.show_cursor = true; }

		private void checkShowCursor_Unchecked(object sender, RoutedEventArgs e)
		{ AppConfig.show_cursor = false; }

		/// <summary>
		/// The flag is kept both in config and in the window's own field.
		/// </summary>
		private void checkShowClicks_Checked(object sender, RoutedEventArgs e)
		{ AppConfig.enableBubbleOnClick = true; enableBubbleOnClick = true; }

		private void checkShowClicks_Unchecked(object sender, RoutedEventArgs e)
		{ AppConfig.enableBubbleOnClick = false; enableBubbleOnClick = false; }

		private void fixAudioRecording_Click(object sender, RoutedEventArgs e)
		{ }

		/// <summary>
		/// The IsInit guard skips value changes made while the window is being set up, so load-time
		/// slider values do not overwrite config. The label shows a whole number in invariant
		/// culture, for example 37.6 becomes "38".
		/// </summary>
		private void slOutputVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (IsInit)
			{
				AppConfig.output_audio_volume = (sender as Slider).Value;
				lblOutputVolume.Content = AppConfig.output_audio_volume.ToString("0", System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		private void slInputVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (IsInit)
			{
				AppConfig.input_audio_volume = (sender as Slider).Value;
				lblInputVolume.Content = AppConfig.input_audio_volume.ToString("0", System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Collects every StepDrawingShape on the canvas and walks them in Number order to check
		/// that numbering runs 1, 2, 3 with no gaps. The loop breaks at the first mismatch, for
		/// example 1, 2, 4 stops at 4 because 3 was expected. A duplicate also stops it: 1, 1 fails
		/// on the second item, where 2 was expected.
		/// </summary>
		private void UpdateFixStepsButton()
		{
			var stepsShape = new List<Tuple<StepDrawingShape, ShapeWrapper>>();

			foreach (var child in cvsMain.Children)
			{
				if (child is ShapeWrapper)
				{
					ShapeWrapper shapeWrapper = child as ShapeWrapper;
					if (shapeWrapper.Shape is StepDrawingShape)
					{
						var shape = shapeWrapper.Shape as StepDrawingShape;
						stepsShape.Add(new Tuple<StepDrawingShape, ShapeWrapper>(shape, shapeWrapper));
					}
				}
			}

			int expectedNumber = 1;
			foreach (var shape in stepsShape.OrderBy(x => x.Item1.Number))
			{
				// The first item is found by reference against the sorted sequence's First() and
				// must be numbered 1. Each later item must be exactly one more than the previous
				// number.
				if (shape == stepsShape.OrderBy(x => x.Item1.Number).First())
				{
					if (shape.Item1.Number != expectedNumber)
					{
						break;
					}
				}
				else
				{
					if (shape.Item1.Number != expectedNumber + 1)
					{
						break;
					}
				}
				expectedNumber = shape.Item1.Number;
			}
		}

		/// <summary>
		/// Returns true when a drawing tool provider was active and has now been cleared, and false
		/// when none was. Removing each mouse handler before adding it keeps exactly one
		/// subscription, however often this is called.
		/// </summary>
		private bool CleanShapeProv()
		{
			MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(RC_MouseLeftDown);
			MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(RC_MouseLeftUp);
			MouseMove -= new System.Windows.Input.MouseEventHandler(RC_MouseMove);

			MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(RC_MouseLeftDown);
			MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(RC_MouseLeftUp);
			MouseMove += new System.Windows.Input.MouseEventHandler(RC_MouseMove);

			if (ShapeProvider != null
			|| ArrowShapeProvider != null
			|| FreeHandShapeProvider != null)
			{
				// While recording, the clickable overlay rectangle is collapsed once the tool is
				// dropped.
				if (State == RegionRecordState.Recording)
				{
					clickableRect.Visibility = Visibility.Collapsed;
				}
				// Freehand canvases stop taking input or hit tests, so strokes already drawn can
				// no longer be edited.
				foreach (var child in cvsMain.Children)
				{
					if (child is FreehandShape)
					{
						FreehandShape freehandShape = child as FreehandShape;
						freehandShape.drawingCanvas.IsEnabled = false;
						freehandShape.drawingCanvas.IsHitTestVisible = false;
					}
				}
				ShapeProvider = null;
				ArrowShapeProvider = null;
				FreeHandShapeProvider = null;

				// Removes the highlight from every edit-toolbar button except btnToggleTools by
				// copying btnSave's foreground. Matching is by brush reference against
				// highlightBrush.
				var buttons = Helpers.Helpers.FindVisualChilds<Button>(boxEdit.Child as Grid);

				foreach (var button in buttons)
				{
					if (button.Foreground == highlightBrush && button.Name != "btnToggleTools")
					{
						button.Foreground = btnSave.Foreground;
					}

					if (button.Content is StackPanel)
					{
						var stack = button.Content as StackPanel;

						// The foreach cast assumes every child of the StackPanel is a TextBlock.
						// Any other child type throws InvalidCastException.
						foreach (TextBlock block in stack.Children)
						{
							if (block.Foreground == highlightBrush)
							{
								block.Foreground = btnSave.Foreground;
							}
						}
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Acts only in the Recorded state. It records the outcome, stores the popup's view model
		/// on App, clears any cursor override and closes the window. State is set before Close() so
		/// it is already in place while the window closes.
		/// </summary>
		private void CreateNewMeldingPopup_SendClicked(object sender, CallAddViewModel e)
		{
			if (State == RegionRecordState.Recorded)
			{
				State = RegionRecordState.CreateNewZalsavexMelding;
				App.CallAddViewModel = e;
				Mouse.OverrideCursor = null;
				Close();
			}
		}

		/// <summary>
		/// Same flow as the handler above, except that no view model is stored.
		/// </summary>
		private void AddToExitingMeldingPopup_SendClicked(object sender, object e)
		{
			if (State == RegionRecordState.Recorded)
			{
				State = RegionRecordState.AddToExistingZalsavexMelding;
				Mouse.OverrideCursor = null;
				Close();
			}
		}
	}
}
