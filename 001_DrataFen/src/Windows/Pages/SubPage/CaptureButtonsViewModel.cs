/*
 * Turns a collection of stored hotkey configurations into per-action hotkey models. The
 * constructor walks the collection once and switches on each entry's type. For each recognised
 * type it stores the entry and a HotkeyModel built by ConvertHotKeyConfToHotKey. Four
 * recording-related types also get a bracketed, upper-cased display string.
 * ConvertHotKeyConfToHotKey combines two self-contained translations: ConvertVkcToKey turns the
 * stored virtual-key code into a WPF Key, and ConvertModsToModifierKeys turns the stored modifier
 * bit mask into WPF ModifierKeys. This class writes its properties only in the constructor, so
 * they reflect the collection as it was at construction time.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using DrataFen.Config;
using DrataFen.Hotkey;
using DrataFen.Native;
using DrataFen.Windows.Controls;
using ModifierKeys = System.Windows.Input.ModifierKeys;

namespace DrataFen.Windows.Pages.SubPage
{
    /// <summary>
    /// Each action has a group of properties: the converted HotkeyModel, the HotkeyConf entry it
    /// was built from, and a fixed HotkeyType. Some groups also have a display string. If the
    /// collection has no entry of a given type, that group's model, conf and string properties stay
    /// null, so readers must allow for null.
    /// </summary>
    public class CaptureButtonsViewModel
    {
        /// <summary>
        /// Bit flags tested against HotkeyConf.Mods in ConvertModsToModifierKeys. They are the same
        /// bits Win32 uses for MOD_ALT, MOD_CONTROL, MOD_SHIFT and MOD_WIN. Any other bit in Mods
        /// is ignored by the conversion.
        /// </summary>
        private const uint ModAlt = 1u;
        private const uint ModControl = 2u;
        private const uint ModShift = 4u;
        private const uint ModWin = 8u;

        /// <summary>
        /// This string property, and the ones for stop, pause and show/hide tools, are the only
        /// display strings the constructor fills. Each is the model's text, upper-cased, between
        /// square brackets.
        /// </summary>
        public HotkeyModel RecordingHotKey { get; set; }
        public string RecordingHotKeyString { get; set; }
        /// <summary>
        /// The HotkeyType properties are expression-bodied constants that do not depend on the
        /// collection. They hold a value even when the matching model and conf are null.
        /// </summary>
        public HotkeyType RecordingHotKeyType => HotkeyType.RecordingHotKeyType;
        public HotkeyConf RecordingHotKeyConf { get; set; }

        public HotkeyModel StopRecordingHotKey { get; set; }
        public string StopRecordingHotKeyString { get; set; }
        public HotkeyType StopRecordingHotKeyType => HotkeyType.StopRecordingHotKeyType;
        public HotkeyConf StopRecordingHotKeyConf { get; set; }

        public HotkeyModel PauseRecordingHotKey { get; set; }
        public string PauseRecordingHotKeyString { get; set; }
        public HotkeyType PauseRecordingHotKeyType => HotkeyType.PauseRecordingHotKeyType;
        public HotkeyConf PauseRecordingHotKeyConf { get; set; }

        public HotkeyModel ShowHideToolsHotKey { get; set; }
        public string ShowHideToolsHotKeyString { get; set; }
        /// <summary>
        /// This group is filled from entries of type ShowHideHotKeyType, a name that differs from
        /// the property prefix, so search by the enum value when tracing it.
        /// </summary>
        public HotkeyType ShowHideToolsHotKeyType => HotkeyType.ShowHideHotKeyType;
        public HotkeyConf ShowHideToolsHotKeyConf { get; set; }

        /// <summary>
        /// From this group to the end, groups have no display string, only a model and a conf.
        /// </summary>
        public HotkeyModel FullScreenHotKey { get; set; }
        public HotkeyType FullScreenType => HotkeyType.Fullscreen;
        public HotkeyConf FullScreenConf { get; set; }

        public HotkeyModel FullScreenRecordingHotKey { get; set; }
        public HotkeyType FullScreenRecordingType => HotkeyType.FullscreenRecording;
        public HotkeyConf FullScreenRecordingConf { get; set; }

        public HotkeyModel RegionRecordingHotKey { get; set; }
        public HotkeyType RegionRecordingType => HotkeyType.RegionRecording;
        public HotkeyConf RegionRecordingConf { get; set; }

        public HotkeyModel ActiveScreenRecordingHotKey { get; set; }
        public HotkeyType ActiveScreenRecordingType => HotkeyType.ActiveScreenRecording;
        public HotkeyConf ActiveScreenRecordingConf { get; set; }

        public HotkeyModel RegionHotKey { get; set; }
        public HotkeyType RegionType => HotkeyType.Region;
        public HotkeyConf RegionConf { get; set; }

        public HotkeyModel SelectWindowHotKey { get; set; }
        public HotkeyType SelectWindowType => HotkeyType.SelectWindow;
        public HotkeyConf SelectWindowConf { get; set; }

        public HotkeyModel ActiveWindowHotKey { get; set; }
        public HotkeyType ActiveWindowType => HotkeyType.ActiveWindow;
        public HotkeyConf ActiveWindowConf { get; set; }

        public HotkeyModel ActiveScreenHotKey { get; set; }
        public HotkeyType ActiveScreenType => HotkeyType.ActiveScreen;
        public HotkeyConf ActiveScreenConf { get; set; }

        /// <summary>
        /// RecordHotKey is filled from HotkeyType.Recording, which is a separate case from
        /// RecordingHotKeyType used by the RecordingHotKey group above.
        /// </summary>
        public HotkeyModel RecordHotKey { get; set; }
        public HotkeyType RecordType => HotkeyType.Recording;
        public HotkeyConf RecordConf { get; set; }

        public HotkeyModel ShowHotkey { get; set; }
        public HotkeyType ShowHotkeyType => HotkeyType.Show;
        public HotkeyConf ShowConf { get; set; }

        /// <summary>
        /// Builds every model eagerly from the given collection. Passing null makes the foreach
        /// throw. An empty collection leaves every model, conf and string property null.
        /// </summary>
        public CaptureButtonsViewModel(ObservableCollection<HotkeyConf> hotkeyConfs)
        {
            // If two entries share a type, the later one overwrites the earlier one's model, conf
            // and string, so the last entry wins. Entries whose type has no case below are skipped
            // without error.
            foreach (HotkeyConf hotkey in hotkeyConfs)
            {
                // Each case sets the conf and the model for one group together. Within a case they
                // always match, which lets later code compare the model against its conf.
                switch (hotkey.Type)
                {
                    case HotkeyType.RegionRecording:
                        RegionRecordingHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        RegionRecordingConf = hotkey;
                        break;
                    case HotkeyType.FullscreenRecording:
                        FullScreenRecordingHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        FullScreenRecordingConf = hotkey;
                        break;
                    case HotkeyType.ActiveScreenRecording:
                        ActiveScreenRecordingHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        ActiveScreenRecordingConf = hotkey;
                        break;
                    case HotkeyType.Fullscreen:
                        FullScreenHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        FullScreenConf = hotkey;
                        break;
                    case HotkeyType.ShowHideHotKeyType:
                        ShowHideToolsHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        ShowHideToolsHotKeyConf = hotkey;
                        // The display string is derived from the converted model, not from the
                        // conf. For example, if the model's ToString gives "abc", the property
                        // becomes "[ABC]". A change to HotkeyModel.ToString changes every
                        // bracketed string.
                        ShowHideToolsHotKeyString = "[" + ShowHideToolsHotKey.ToString().ToUpper() + "]";
                        break;
                    case HotkeyType.RecordingHotKeyType:
                        RecordingHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        RecordingHotKeyConf = hotkey;
                        // Same bracket-and-upper-case rule as the show/hide string. These four
                        // strings are built only here, so replacing a model later through its
                        // setter does not refresh its string.
                        RecordingHotKeyString = "[" + RecordingHotKey.ToString().ToUpper() + "]";
                        break;
                    case HotkeyType.StopRecordingHotKeyType:
                        StopRecordingHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        StopRecordingHotKeyConf = hotkey;
                        StopRecordingHotKeyString = "[" + StopRecordingHotKey.ToString().ToUpper() + "]";
                        break;
                    case HotkeyType.PauseRecordingHotKeyType:
                        PauseRecordingHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        PauseRecordingHotKeyConf = hotkey;
                        PauseRecordingHotKeyString = "[" + PauseRecordingHotKey.ToString().ToUpper() + "]";
                        break;
                    case HotkeyType.Region:
                        RegionHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        RegionConf = hotkey;
                        break;
                    case HotkeyType.ActiveScreen:
                        ActiveScreenHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        ActiveScreenConf = hotkey;
                        break;
                    case HotkeyType.ActiveWindow:
                        ActiveWindowHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        ActiveWindowConf = hotkey;
                        break;
                    case HotkeyType.SelectWindow:
                        SelectWindowHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        SelectWindowConf = hotkey;
                        break;
                    case HotkeyType.Recording:
                        // This and the following case fill the model and conf only. No display
                        // string is produced for them.
                        RecordHotKey = ConvertHotKeyConfToHotKey(hotkey);
                        RecordConf = hotkey;
                        break;

                    case HotkeyType.Show:
                        ShowHotkey = ConvertHotKeyConfToHotKey(hotkey);
                        ShowConf = hotkey;
                        break;
                }
            }
        }

        /// <summary>
        /// Combines the two translations with two flags read from the conf. Key and modifiers come
        /// from ConvertVkcToKey and ConvertModsToModifierKeys. The registration and default flags
        /// come straight from the stored fields. The result is a new HotkeyModel on every call, and
        /// no state of this class is touched.
        /// </summary>
        public HotkeyModel ConvertHotKeyConfToHotKey(HotkeyConf hotkeyConf)
        {
            // An unmapped code does not throw here. ConvertVkcToKey returns Key.LeftAlt for it, so
            // the model's key can differ from what Vkc encodes.
            var key = ConvertVkcToKey(hotkeyConf.Vkc);
            var modifierKeys = ConvertModsToModifierKeys(hotkeyConf.Mods);
            // The default check gets the raw Mods and Vkc values rather than the converted Key and
            // ModifierKeys. Its answer therefore does not depend on the mapping tables below.
            var isDefault = HotkeyConfig.IsDefault(hotkeyConf.Mods, hotkeyConf.Vkc, hotkeyConf.Type);
            // Any Registration value other than Registered yields false.
            var isRegistered = hotkeyConf.Registration == Hotkey.Registration.Registered;
            return new HotkeyModel(key, modifierKeys, isRegistered, isDefault);
        }

        /// <summary>
        /// Maps a stored virtual-key code to the WPF Key enum through one explicit case per
        /// supported code. Only the low 16 bits of the argument take part.
        /// </summary>
        public Key ConvertVkcToKey(uint value)
        {
            // The cast to ushort drops the upper 16 bits before the lookup. For example,
            // 0x00010041 and 0x00000041 select the same case.
            var vk = (VirtualKeyCode)(ushort)value;
            switch (vk)
            {
                case VirtualKeyCode.CANCEL:
                    return Key.Cancel;
                case VirtualKeyCode.BACK:
                    return Key.Back;
                case VirtualKeyCode.TAB:
                    return Key.Tab;
                case VirtualKeyCode.CLEAR:
                    return Key.Clear;
                case VirtualKeyCode.RETURN:
                    return Key.Return;
                // The side-neutral SHIFT, CONTROL and MENU codes map to the left-hand WPF keys.
                // They therefore give the same Key as LSHIFT, LCONTROL and LMENU, and the reverse
                // mapping cannot tell them apart.
                case VirtualKeyCode.SHIFT:
                    return Key.LeftShift;
                case VirtualKeyCode.CONTROL:
                    return Key.LeftCtrl;
                case VirtualKeyCode.MENU:
                    return Key.LeftAlt;
                case VirtualKeyCode.PAUSE:
                    return Key.Pause;
                case VirtualKeyCode.CAPITAL:
                    return Key.Capital;
                case VirtualKeyCode.KANA:
                    return Key.KanaMode;
                case VirtualKeyCode.JUNJA:
                    return Key.JunjaMode;
                case VirtualKeyCode.FINAL:
                    return Key.FinalMode;
                case VirtualKeyCode.HANJA:
                    return Key.HanjaMode;
                case VirtualKeyCode.ESCAPE:
                    return Key.Escape;
                case VirtualKeyCode.CONVERT:
                    return Key.ImeConvert;
                case VirtualKeyCode.NONCONVERT:
                    return Key.ImeNonConvert;
                case VirtualKeyCode.ACCEPT:
                    return Key.ImeAccept;
                case VirtualKeyCode.MODECHANGE:
                    return Key.ImeModeChange;
                case VirtualKeyCode.SPACE:
                    return Key.Space;
                case VirtualKeyCode.PRIOR:
                    return Key.Prior;
                case VirtualKeyCode.NEXT:
                    return Key.Next;
                case VirtualKeyCode.END:
                    return Key.End;
                case VirtualKeyCode.HOME:
                    return Key.Home;
                case VirtualKeyCode.LEFT:
                    return Key.Left;
                case VirtualKeyCode.UP:
                    return Key.Up;
                case VirtualKeyCode.RIGHT:
                    return Key.Right;
                case VirtualKeyCode.DOWN:
                    return Key.Down;
                case VirtualKeyCode.SELECT:
                    return Key.Select;
                case VirtualKeyCode.PRINT:
                    return Key.Print;
                case VirtualKeyCode.EXECUTE:
                    return Key.Execute;
                case VirtualKeyCode.SNAPSHOT:
                    return Key.Snapshot;
                case VirtualKeyCode.INSERT:
                    return Key.Insert;
                case VirtualKeyCode.DELETE:
                    return Key.Delete;
                case VirtualKeyCode.HELP:
                    return Key.Help;
                // The digit-row keys map to Key.D0 through Key.D9. The numeric keypad digits
                // further down map to the separate NumPad0 through NumPad9 values.
                case VirtualKeyCode.KEY_0:
                    return Key.D0;
                case VirtualKeyCode.KEY_1:
                    return Key.D1;
                case VirtualKeyCode.KEY_2:
                    return Key.D2;
                case VirtualKeyCode.KEY_3:
                    return Key.D3;
                case VirtualKeyCode.KEY_4:
                    return Key.D4;
                case VirtualKeyCode.KEY_5:
                    return Key.D5;
                case VirtualKeyCode.KEY_6:
                    return Key.D6;
                case VirtualKeyCode.KEY_7:
                    return Key.D7;
                case VirtualKeyCode.KEY_8:
                    return Key.D8;
                case VirtualKeyCode.KEY_9:
                    return Key.D9;
                case VirtualKeyCode.KEY_A:
                    return Key.A;
                case VirtualKeyCode.KEY_B:
                    return Key.B;
                case VirtualKeyCode.KEY_C:
                    return Key.C;
                case VirtualKeyCode.KEY_D:
                    return Key.D;
                case VirtualKeyCode.KEY_E:
                    return Key.E;
                case VirtualKeyCode.KEY_F:
                    return Key.F;
                case VirtualKeyCode.KEY_G:
                    return Key.G;
                case VirtualKeyCode.KEY_H:
                    return Key.H;
                case VirtualKeyCode.KEY_I:
                    return Key.I;
                case VirtualKeyCode.KEY_J:
                    return Key.J;
                case VirtualKeyCode.KEY_K:
                    return Key.K;
                case VirtualKeyCode.KEY_L:
                    return Key.L;
                case VirtualKeyCode.KEY_M:
                    return Key.M;
                case VirtualKeyCode.KEY_N:
                    return Key.N;
                case VirtualKeyCode.KEY_O:
                    return Key.O;
                case VirtualKeyCode.KEY_P:
                    return Key.P;
                case VirtualKeyCode.KEY_Q:
                    return Key.Q;
                case VirtualKeyCode.KEY_R:
                    return Key.R;
                case VirtualKeyCode.KEY_S:
                    return Key.S;
                case VirtualKeyCode.KEY_T:
                    return Key.T;
                case VirtualKeyCode.KEY_U:
                    return Key.U;
                case VirtualKeyCode.KEY_V:
                    return Key.V;
                case VirtualKeyCode.KEY_W:
                    return Key.W;
                case VirtualKeyCode.KEY_X:
                    return Key.X;
                case VirtualKeyCode.KEY_Y:
                    return Key.Y;
                case VirtualKeyCode.KEY_Z:
                    return Key.Z;
                case VirtualKeyCode.LWIN:
                    return Key.LWin;
                case VirtualKeyCode.RWIN:
                    return Key.RWin;
                case VirtualKeyCode.APPS:
                    return Key.Apps;
                case VirtualKeyCode.SLEEP:
                    return Key.Sleep;
                case VirtualKeyCode.NUMPAD0:
                    return Key.NumPad0;
                case VirtualKeyCode.NUMPAD1:
                    return Key.NumPad1;
                case VirtualKeyCode.NUMPAD2:
                    return Key.NumPad2;
                case VirtualKeyCode.NUMPAD3:
                    return Key.NumPad3;
                case VirtualKeyCode.NUMPAD4:
                    return Key.NumPad4;
                case VirtualKeyCode.NUMPAD5:
                    return Key.NumPad5;
                case VirtualKeyCode.NUMPAD6:
                    return Key.NumPad6;
                case VirtualKeyCode.NUMPAD7:
                    return Key.NumPad7;
                case VirtualKeyCode.NUMPAD8:
                    return Key.NumPad8;
                case VirtualKeyCode.NUMPAD9:
                    return Key.NumPad9;
                case VirtualKeyCode.MULTIPLY:
                    return Key.Multiply;
                case VirtualKeyCode.ADD:
                    return Key.Add;
                case VirtualKeyCode.SEPARATOR:
                    return Key.Separator;
                case VirtualKeyCode.SUBTRACT:
                    return Key.Subtract;
                case VirtualKeyCode.DECIMAL:
                    return Key.Decimal;
                case VirtualKeyCode.DIVIDE:
                    return Key.Divide;
                case VirtualKeyCode.F1:
                    return Key.F1;
                case VirtualKeyCode.F2:
                    return Key.F2;
                case VirtualKeyCode.F3:
                    return Key.F3;
                case VirtualKeyCode.F4:
                    return Key.F4;
                case VirtualKeyCode.F5:
                    return Key.F5;
                case VirtualKeyCode.F6:
                    return Key.F6;
                case VirtualKeyCode.F7:
                    return Key.F7;
                case VirtualKeyCode.F8:
                    return Key.F8;
                case VirtualKeyCode.F9:
                    return Key.F9;
                case VirtualKeyCode.F10:
                    return Key.F10;
                case VirtualKeyCode.F11:
                    return Key.F11;
                case VirtualKeyCode.F12:
                    return Key.F12;
                case VirtualKeyCode.F13:
                    return Key.F13;
                case VirtualKeyCode.F14:
                    return Key.F14;
                case VirtualKeyCode.F15:
                    return Key.F15;
                case VirtualKeyCode.F16:
                    return Key.F16;
                case VirtualKeyCode.F17:
                    return Key.F17;
                case VirtualKeyCode.F18:
                    return Key.F18;
                case VirtualKeyCode.F19:
                    return Key.F19;
                case VirtualKeyCode.F20:
                    return Key.F20;
                case VirtualKeyCode.F21:
                    return Key.F21;
                case VirtualKeyCode.F22:
                    return Key.F22;
                case VirtualKeyCode.F23:
                    return Key.F23;
                case VirtualKeyCode.F24:
                    return Key.F24;
                case VirtualKeyCode.NUMLOCK:
                    return Key.NumLock;
                case VirtualKeyCode.SCROLL:
                    return Key.Scroll;
                // These side-specific codes map to their own left or right WPF keys. LSHIFT,
                // LCONTROL and LMENU collide with the generic codes above.
                case VirtualKeyCode.LSHIFT:
                    return Key.LeftShift;
                case VirtualKeyCode.RSHIFT:
                    return Key.RightShift;
                case VirtualKeyCode.LCONTROL:
                    return Key.LeftCtrl;
                case VirtualKeyCode.RCONTROL:
                    return Key.RightCtrl;
                case VirtualKeyCode.LMENU:
                    return Key.LeftAlt;
                case VirtualKeyCode.RMENU:
                    return Key.RightAlt;
                case VirtualKeyCode.BROWSER_BACK:
                    return Key.BrowserBack;
                case VirtualKeyCode.BROWSER_FORWARD:
                    return Key.BrowserForward;
                case VirtualKeyCode.BROWSER_REFRESH:
                    return Key.BrowserRefresh;
                case VirtualKeyCode.BROWSER_STOP:
                    return Key.BrowserStop;
                case VirtualKeyCode.BROWSER_SEARCH:
                    return Key.BrowserSearch;
                case VirtualKeyCode.BROWSER_FAVORITES:
                    return Key.BrowserFavorites;
                case VirtualKeyCode.BROWSER_HOME:
                    return Key.BrowserHome;
                case VirtualKeyCode.VOLUME_MUTE:
                    return Key.VolumeMute;
                case VirtualKeyCode.VOLUME_DOWN:
                    return Key.VolumeDown;
                case VirtualKeyCode.VOLUME_UP:
                    return Key.VolumeUp;
                case VirtualKeyCode.MEDIA_NEXT_TRACK:
                    return Key.MediaNextTrack;
                case VirtualKeyCode.MEDIA_PREV_TRACK:
                    return Key.MediaPreviousTrack;
                case VirtualKeyCode.MEDIA_STOP:
                    return Key.MediaStop;
                case VirtualKeyCode.MEDIA_PLAY_PAUSE:
                    return Key.MediaPlayPause;
                case VirtualKeyCode.LAUNCH_MAIL:
                    return Key.LaunchMail;
                case VirtualKeyCode.LAUNCH_MEDIA_SELECT:
                    return Key.SelectMedia;
                case VirtualKeyCode.LAUNCH_APP1:
                    return Key.LaunchApplication1;
                case VirtualKeyCode.LAUNCH_APP2:
                    return Key.LaunchApplication2;
                // The OEM codes map by name to WPF's Oem values. Which printed character each
                // produces depends on the keyboard layout, not on this table.
                case VirtualKeyCode.OEM_1:
                    return Key.Oem1;
                case VirtualKeyCode.OEM_PLUS:
                    return Key.OemPlus;
                case VirtualKeyCode.OEM_COMMA:
                    return Key.OemComma;
                case VirtualKeyCode.OEM_MINUS:
                    return Key.OemMinus;
                case VirtualKeyCode.OEM_PERIOD:
                    return Key.OemPeriod;
                case VirtualKeyCode.OEM_2:
                    return Key.Oem2;
                case VirtualKeyCode.OEM_3:
                    return Key.Oem3;
                case VirtualKeyCode.OEM_4:
                    return Key.Oem4;
                case VirtualKeyCode.OEM_5:
                    return Key.Oem5;
                case VirtualKeyCode.OEM_6:
                    return Key.Oem6;
                case VirtualKeyCode.OEM_7:
                    return Key.Oem7;
                case VirtualKeyCode.OEM_8:
                    return Key.Oem8;
                case VirtualKeyCode.OEM_102:
                    return Key.Oem102;
                case VirtualKeyCode.PROCESSKEY:
                    return Key.ImeProcessed;
                case VirtualKeyCode.ATTN:
                    return Key.Attn;
                case VirtualKeyCode.CRSEL:
                    return Key.CrSel;
                case VirtualKeyCode.EXSEL:
                    return Key.ExSel;
                case VirtualKeyCode.EREOF:
                    return Key.EraseEof;
                case VirtualKeyCode.PLAY:
                    return Key.Play;
                case VirtualKeyCode.ZOOM:
                    return Key.Zoom;
                case VirtualKeyCode.NONAME:
                    return Key.NoName;
                case VirtualKeyCode.PA1:
                    return Key.Pa1;
                case VirtualKeyCode.OEM_CLEAR:
                    return Key.OemClear;
                // Any code without a case, after truncation to 16 bits, comes back as Key.LeftAlt
                // rather than as an error.
                default:
                    return  Key.LeftAlt;
            }
        }

        /// <summary>
        /// Turns the modifier bit mask into WPF ModifierKeys by writing each set flag's enum name
        /// into a comma-separated string, then parsing the names back and OR-ing them. WPF
        /// ModifierKeys uses the same values (Alt 1, Control 2, Shift 4, Windows 8). The result
        /// therefore equals the low four bits of the mask taken as ModifierKeys.
        /// </summary>
        public ModifierKeys ConvertModsToModifierKeys(uint value)
        {
            // The builder receives each enum value through Append(object), which writes its
            // ToString name, for example "Control". Each name is followed by a trailing comma.
            var strBuilder = new StringBuilder();
            // The flags are tested in the order Control, Alt, Shift, Windows. Because they are
            // OR-ed at the end, the order does not affect the result. For example, value 6 builds
            // "Control,Shift,".
            if ((value & ModControl) == ModControl)
            {
                strBuilder.Append(ModifierKeys.Control);
                strBuilder.Append(",");
            }

            if ((value & ModAlt) == ModAlt)
            {
                strBuilder.Append(ModifierKeys.Alt);
                strBuilder.Append(",");
            }

            if ((value & ModShift) == ModShift)
            {
                strBuilder.Append(ModifierKeys.Shift);
                strBuilder.Append(",");
            }

            if ((value & ModWin) == ModWin)
            {
                strBuilder.Append(ModifierKeys.Windows);
                strBuilder.Append(",");
            }

            // Trim only removes whitespace, which the builder never writes. The string is empty
            // exactly when none of the four bits is set. For example, 0 or 16 takes this path.
            var str = strBuilder.ToString().Trim();
            // No recognised modifier bit means no modifier, so None is returned without any
            // parsing.
            if (string.IsNullOrEmpty(str))
            {
                return ModifierKeys.None;
            }
            else
            {
                // Drops the final trailing comma so that Split does not yield an empty last
                // element. Enum.Parse would throw on an empty name. For example, "Control,Shift,"
                // becomes "Control,Shift".
                str = str.Remove(str.Length - 1);
                var strs = str.Split(',');
                // Each piece is one of the four names written above, so Enum.Parse always finds a
                // matching member. For example, ["Control", "Shift"] becomes [Control, Shift].
                var modifierKeysList = strs.Select(r => (ModifierKeys) Enum.Parse(typeof(ModifierKeys), r)).ToList();

                // The loop starts from None, which is zero in WPF. The first branch and the OR
                // branch therefore give the same value, and the loop is a plain OR of all parsed
                // flags.
                var modifierKeys = ModifierKeys.None;
                foreach (var modifierKey in modifierKeysList)
                {
                    if (modifierKeys == ModifierKeys.None)
                    {
                        modifierKeys = modifierKey;
                    }
                    else
                    {
                        modifierKeys = modifierKeys | modifierKey;
                    }
                }

                // For value 6 the loop gives Control | Shift. For value 15 it gives all four
                // modifiers together.
                return modifierKeys;
            }
        }
    }
}
