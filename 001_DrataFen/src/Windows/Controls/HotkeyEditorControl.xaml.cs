/*
 * Lets the user view, capture, cancel or reset one keyboard shortcut, chosen by HotkeyType, and
 * writes the result into the shared HotkeyConfig entries. StartEdit backs up Vkc and Mods, zeroes
 * them, clears Hotkey and suspends hotkeys. Key down watches for Escape and the Windows key. Key
 * up turns the released key and the held modifiers into a virtual-key code and modifier bits, then
 * CompleteAquire either saves them or restores the backup. The Escape cancel, CompleteAquire and
 * StartReset each rebuild Hotkey, clear focus and lift the suspension; CompleteAquire and
 * StartReset also post a warning for each entry whose registration failed or is missing.
 */
using DrataFen.Config;
using DrataFen.Enums;
using DrataFen.Extensions;
using DrataFen.Hotkey;
using DrataFen.Warnings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DrataFen.Windows.Controls
{
    /// <summary>
    /// Interaction logic for HotkeyEditorControl.xaml
    /// </summary>
    public partial class HotkeyEditorControl : UserControl
    {
        #region Properties
        /// <summary>
        /// Captured once when the control is built; CompleteAquire, StartReset and the Escape
        /// cancel search it for the entry whose Type equals HotkeyType, and the warning loops scan
        /// all of it.
        /// </summary>
        public ObservableCollection<HotkeyConf> Confs { get; } = HotkeyConfig.Hotkeys;

        /// <summary>
        /// Display model of the current shortcut: null while an edit is listening or after a bare
        /// Delete or Backspace, and rebuilt from Vkc and Mods when an edit ends or a reset runs.
        /// </summary>
        public static readonly DependencyProperty HotkeyProperty =
        DependencyProperty.Register("Hotkey", typeof(HotkeyModel), typeof(HotkeyEditorControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public HotkeyModel Hotkey
        {
            get { return (HotkeyModel)GetValue(HotkeyProperty); }
            set { SetValue(HotkeyProperty, value); }
        }

        /// <summary>
        /// Selects which HotkeyConfig entry this control edits; defaults to Fullscreen.
        /// </summary>
        public static readonly DependencyProperty HotkeyTypeProperty =
        DependencyProperty.Register("HotkeyType", typeof(HotkeyType), typeof(HotkeyEditorControl), new FrameworkPropertyMetadata(HotkeyType.Fullscreen, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public HotkeyType HotkeyType
        {
            get { return (HotkeyType)GetValue(HotkeyTypeProperty); }
            set { SetValue(HotkeyTypeProperty, value); }
        }

        /// <summary>
        /// Modifier bit set: Alt 0x1, Control 0x2, Shift 0x4, Windows 0x8, so Control+Alt is 0x3.
        /// </summary>
        public static readonly DependencyProperty ModsProperty =
        DependencyProperty.Register("Mods", typeof(uint), typeof(HotkeyEditorControl), new FrameworkPropertyMetadata((uint)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public uint Mods
        {
            get { return (uint)GetValue(ModsProperty); }
            set { SetValue(ModsProperty, value); }
        }

        /// <summary>
        /// Virtual-key code of the non-modifier key, 0 when none is set.
        /// </summary>
        public static readonly DependencyProperty VkcProperty =
        DependencyProperty.Register("Vkc", typeof(uint), typeof(HotkeyEditorControl), new FrameworkPropertyMetadata((uint)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public uint Vkc
        {
            get { return (uint)GetValue(VkcProperty); }
            set { SetValue(VkcProperty, value); }
        }
        /// <summary>
        /// Saved by StartEdit so an Escape cancel or a combination already in use can put the old
        /// pair back.
        /// </summary>
        private uint vkcbackup { get; set; }
        private uint modsbackup { get; set; }
        /// <summary>
        /// Set on key down while a Windows key is held, and consumed on the next listening key up,
        /// where it adds the Windows modifier to what Keyboard.Modifiers reports.
        /// </summary>
        private bool waswindowskeypressed { get; set; }
        public static readonly DependencyProperty HideBorderProperty =
        DependencyProperty.Register(nameof(HideBorder), typeof(bool), typeof(HotkeyEditorControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool HideBorder
        {
            get { return (bool)GetValue(HideBorderProperty); }
            set { SetValue(HideBorderProperty, value); }
        }
        public static readonly DependencyProperty ShowButtonsProperty =
        DependencyProperty.Register(nameof(ShowButtons), typeof(bool), typeof(HotkeyEditorControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool ShowButtons
        {
            get { return (bool)GetValue(ShowButtonsProperty); }
            set { SetValue(ShowButtonsProperty, value); }
        }
        /// <summary>
        /// True only from StartEdit until the edit ends; while false, key up does nothing beyond
        /// marking the event handled.
        /// </summary>
        bool listenForKeyPresses { get; set; }
        #endregion
        public HotkeyEditorControl()
        {
            InitializeComponent();
        }

        private void HotkeyTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Every key-up is marked handled, whether or not an edit is running, so the text box
            // never acts on the key itself.
            e.Handled = true;
            if (listenForKeyPresses)
            {
                var modifiers = Keyboard.Modifiers;
                if (waswindowskeypressed)
                {
                    modifiers |= ModifierKeys.Windows;
                    waswindowskeypressed = false;
                }
                var key = e.Key;
                // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so
                // Alt+F still yields the code for F.
                if (key == Key.System)
                {
                    key = e.SystemKey;
                }
                // Vkc is set before the reset check, so a bare Delete briefly holds its own code
                // before being zeroed.
                Vkc = (uint)KeyInterop.VirtualKeyFromKey(key);
                // A bare Delete or Backspace clears the shown hotkey and its key but leaves listening
                // on, so the user can still type a combination. Escape has ended the edit on key down.
                if (modifiers == ModifierKeys.None && (key == Key.Delete || key == Key.Back || key == Key.Escape))// reset
                {
                    Hotkey = null;
                    Vkc = 0;
                }
                else
                {
                    // Releasing a modifier or one of these keys on its own is not a combination:
                    // return keeps listening and leaves Mods untouched, so the user can go on to
                    // the main key.
                    if (key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt || key == Key.LeftShift || key == Key.RightShift || key == Key.LWin || key == Key.RWin || key == Key.Clear || key == Key.OemClear || key == Key.Apps)
                    {
                        return;
                    }
                    // Bits are ORed onto the zero Mods left by StartEdit; Ctrl+Shift+K gives Mods
                    // 0x6 and the code for K in Vkc.
                    if (modifiers.Has(ModifierKeys.Alt))
                    {
                        Mods |= 0x0001;
                    }
                    if (modifiers.Has(ModifierKeys.Control))
                    {
                        Mods |= 0x0002;
                    }
                    if (modifiers.Has(ModifierKeys.Shift))
                    {
                        Mods |= 0x0004;
                    }
                    if (modifiers.Has(ModifierKeys.Windows))
                    {
                        Mods |= 0x0008;
                    }
                    CompleteAquire();
                }
            }
        }
        void CompleteAquire()
        {
            // Clears notifications before the warning loop below posts the current ones.
            App.MainScreen.ResetNotifications();
            listenForKeyPresses = false;
           // The entry for this control's HotkeyType is passed to IsKeyComboFree as the entry
           // under change, and is then updated in place.
           var currenthotkey = Confs.Where(x => x.Type == HotkeyType).FirstOrDefault();
            // On success the pair is written to the entry, then UpdateHotkeys and Save run before
            // Registration is read, so the model shows the state after the update.
            if (HotkeyConfig.IsKeyComboFree(Mods, Vkc, currenthotkey))
            {
                var isdefault = HotkeyConfig.IsDefault(Mods, Vkc, HotkeyType);
                currenthotkey.Mods = Mods;
                currenthotkey.Vkc = Vkc;
                HotkeyConfig.UpdateHotkeys();
                HotkeyConfig.Save();
                Hotkey = new HotkeyModel(
                    KeyInterop.KeyFromVirtualKey((int)Vkc),
                    ConvertModsToModifierKeys(Mods),
                    currenthotkey.Registration == Registration.Registered,
                    isdefault);
            }
            else
            {
                // A combination already in use restores the pair from before StartEdit; nothing is
                // written to the entry or saved.
                MessageBox.Show("Hotkey combination already in use!");
                Vkc = vkcbackup;
                Mods = modsbackup;
                var isdefault = HotkeyConfig.IsDefault(Mods, Vkc, HotkeyType);
                Hotkey = new HotkeyModel(
                    KeyInterop.KeyFromVirtualKey((int)Vkc),
                    ConvertModsToModifierKeys(Mods),
                    currenthotkey.Registration == Registration.Registered,
                    isdefault);
            }

            // Adds one warning per entry with a failed or missing registration.
            foreach (var item in Confs.Where(x => x.Registration == Registration.Error || x.Registration == Registration.Unregistered))
            {
                // Invoke runs the warning creation on the main screen's dispatcher thread and
                // waits for it to finish.
                App.MainScreen.Dispatcher.Invoke(() =>
                {
                    var warning = new WarningModel(WarningType.NoHotKeysConfigured, "Could not load hotkey for the \"" + item.Type.ToString().ToLower() + "\" action. This hotkey may be used by another app.", "Reset all hotkeys");
                    App.MainScreen.UpdateNotifications(warning);
                });
            }
            // Dropping focus and lifting the suspension set by StartEdit ends the edit.
            Keyboard.ClearFocus();
            HotkeyConfig.Suspend(false);
        }
        private void HotkeyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            HotkeyTextBox.SelectionStart = HotkeyTextBox.Text.Length; //make the textbox autoscroll so hotkey is visible when text too long
        }

        /// <summary>
        /// Each modifier held adds its bit, so Control|Shift gives 0x6.
        /// </summary>
        public uint ConvertModsToUint(ModifierKeys modifierKeys)
        {
            // Uses the same bit layout as the key-up handler; ModifierKeys.None gives 0.
            uint modifierConverted = 0;
            if (modifierKeys.Has(ModifierKeys.Alt))
            {
                modifierConverted |= 0x0001;
            }

            if (modifierKeys.Has(ModifierKeys.Control))
            {
                modifierConverted |= 0x0002;
            }

            if (modifierKeys.Has(ModifierKeys.Shift))
            {
                modifierConverted |= 0x0004;
            }
            if (modifierKeys.Has(ModifierKeys.Windows))
            {
                modifierConverted |= 0x0008;
            }

            return modifierConverted;
        }
        /// <summary>
        /// Maps a WPF Key to the virtual-key code form stored in Vkc.
        /// </summary>
        public uint ConvertKeyToUint(Key key)
        {
            return (uint)KeyInterop.VirtualKeyFromKey(key);
        }
        /// <summary>
        /// Reverses the bit layout by naming each set bit, joining the names with commas and
        /// parsing each one back: 0x6 builds "Control,Shift,", drops the last comma and yields
        /// Control|Shift. Bits above 0x8 are ignored.
        /// </summary>
        public ModifierKeys ConvertModsToModifierKeys(uint value)
        {
            StringBuilder stringBuilder = new StringBuilder();

            if ((value & 0x0002) == 0x0002)
            {
                stringBuilder.Append(ModifierKeys.Control);
                stringBuilder.Append(",");
            }
            if ((value & 0x0001) == 0x0001)
            {
                stringBuilder.Append(ModifierKeys.Alt);
                stringBuilder.Append(",");
            }
            if ((value & 0x0004) == 0x0004)
            {
                stringBuilder.Append(ModifierKeys.Shift);
                stringBuilder.Append(",");
            }
            if ((value & 0x0008) == 0x0008)
            {
                stringBuilder.Append(ModifierKeys.Windows);
                stringBuilder.Append(",");
            }

            string mods = stringBuilder.ToString().Trim();
            // With no bits set it returns None before the trailing-comma removal, because Remove
            // would be given -1 on an empty string.
            if (string.IsNullOrEmpty(mods))
            {
                return ModifierKeys.None;
            }
            string revisedmods = mods.Remove(mods.Length - 1);

            List<ModifierKeys> modsList = revisedmods.Split(',').Select(r => (ModifierKeys)Enum.Parse(typeof(ModifierKeys), r)).ToList();

            ModifierKeys combinedMods = ModifierKeys.None;
            // The first parsed flag seeds the result and each later flag is ORed in.
            foreach (ModifierKeys mod in modsList)
            {
                if (combinedMods == ModifierKeys.None)
                {
                    combinedMods = mod;
                }
                else
                {
                    combinedMods |= mod;
                }
            }
            return combinedMods;
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            StartEdit();
        }
        /// <summary>
        /// Starts listening: the current pair is backed up before being zeroed, because key up ORs
        /// new bits onto Mods, and Escape or a taken combination restores the backup.
        /// </summary>
        public void StartEdit()
        {
            listenForKeyPresses = true;
            vkcbackup = Vkc;
            modsbackup = Mods;
            Vkc = 0;
            Mods = 0;
            Hotkey = null;
            HotkeyTextBox.Focus();
            // This suspension is lifted by CompleteAquire, the Escape cancel or StartReset.
            HotkeyConfig.Suspend(true);
        }
        /// <summary>
        /// Stops any edit and replaces this type's entry with its default through RestoreDefaults,
        /// then runs UpdateHotkeys, saves, and rebuilds Hotkey with the default flag set to true.
        /// </summary>
        public void StartReset()
        {
            App.MainScreen.ResetNotifications();
            listenForKeyPresses = false;
            var keyconf = HotkeyConfig.RestoreDefaults(HotkeyType, false);
            Vkc = keyconf.Vkc;
            Mods = keyconf.Mods;
            HotkeyConfig.UpdateHotkeys();
            HotkeyConfig.Save();
            Hotkey = new HotkeyModel(
                KeyInterop.KeyFromVirtualKey((int)Vkc),
                ConvertModsToModifierKeys(Mods),
                keyconf.Registration == Registration.Registered,
                true);
            Keyboard.ClearFocus();
            HotkeyConfig.Suspend(false);

            // Same warning pass as CompleteAquire, here run after focus and the suspension are
            // released.
            foreach (var item in Confs.Where(x => x.Registration == Registration.Error || x.Registration == Registration.Unregistered))
            {
                App.MainScreen.Dispatcher.Invoke(() =>
                {
                    var warning = new WarningModel(WarningType.NoHotKeysConfigured, "Could not load hotkey for the \"" + item.Type.ToString().ToLower() + "\" action. This hotkey may be used by another app.", "Reset all hotkeys");
                    App.MainScreen.UpdateNotifications(warning);
                });
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            StartReset();
        }

        private void HotkeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape is caught on key down to cancel an edit: listening stops, values are restored
            // from the backup and nothing is saved.
            if (e.Key == Key.Escape && listenForKeyPresses) //cancel
            {
                // The Windows flag is cleared as well, so a stale value is not carried into the
                // next edit.
                listenForKeyPresses = false;
                waswindowskeypressed = false;
                // Registration is read from the unchanged entry, because nothing was saved.
                var currenthotkey = Confs.Where(x => x.Type == HotkeyType).FirstOrDefault();
                Vkc = vkcbackup;
                Mods = modsbackup;
                var isdefault = HotkeyConfig.IsDefault(Mods, Vkc, HotkeyType);
                Hotkey = new HotkeyModel(
                    KeyInterop.KeyFromVirtualKey((int)Vkc),
                    ConvertModsToModifierKeys(Mods),
                    currenthotkey.Registration == Registration.Registered,
                    isdefault);
                Keyboard.ClearFocus();
                HotkeyConfig.Suspend(false);
            }
            else if (Keyboard.IsKeyDown(Key.LWin) || Keyboard.IsKeyDown(Key.RWin))
            {
                waswindowskeypressed = true;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Pushes the text box's current text to its binding source once, on load.
            HotkeyTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
    }
}
