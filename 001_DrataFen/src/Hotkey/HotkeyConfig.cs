using DrataFen.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace DrataFen.Hotkey
{
    /// <summary>
    /// The global hotkeys: one conf per HotkeyType that App acts on (the screenshot types have no
    /// job here, so they are neither registered nor shown), kept in Hotkeys.txt beside the per-user
    /// Ext.config and registered with Windows on the window given to Start. A press raises
    /// HotkeyPressed unless the hotkeys are suspended.
    /// </summary>
    public static class HotkeyConfig
    {
        private const int WM_HOTKEY = 0x0312;
        private const uint Alt = 1, Control = 2, Shift = 4;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private static readonly Dictionary<HotkeyType, (uint Mods, uint Vkc)> Defaults = new Dictionary<HotkeyType, (uint, uint)>
        {
            { HotkeyType.FullscreenRecording, (Control | Alt, (uint)VirtualKeyCode.KEY_F) },
            { HotkeyType.RegionRecording, (Control | Alt, (uint)VirtualKeyCode.KEY_R) },
            { HotkeyType.ActiveScreenRecording, (Control | Alt, (uint)VirtualKeyCode.KEY_S) },
            { HotkeyType.Recording, (Control | Alt, (uint)VirtualKeyCode.KEY_V) },
            { HotkeyType.Show, (Control | Shift, (uint)VirtualKeyCode.KEY_D) },
            { HotkeyType.RecordingHotKeyType, (Control | Shift, (uint)VirtualKeyCode.F9) },
            { HotkeyType.StopRecordingHotKeyType, (Control | Shift, (uint)VirtualKeyCode.F10) },
            { HotkeyType.PauseRecordingHotKeyType, (Control | Shift, (uint)VirtualKeyCode.F11) },
            { HotkeyType.ShowHideHotKeyType, (Control | Shift, (uint)VirtualKeyCode.KEY_H) },
        };

        private static readonly string HotkeysPath = Path.Combine(Path.GetDirectoryName(AppConfig.ExtConfigPoint), "Hotkeys.txt");

        private static IntPtr handle = IntPtr.Zero;
        private static bool suspended;

        /// <summary>
        /// Raised on the UI thread when a registered hotkey is pressed.
        /// </summary>
        public static event Action<HotkeyType> HotkeyPressed;

        public static ObservableCollection<HotkeyConf> Hotkeys { get; } = Load();

        /// <summary>
        /// Registers every hotkey on the window's handle and listens for WM_HOTKEY there.
        /// </summary>
        public static void Start(System.Windows.Window window)
        {
            handle = new WindowInteropHelper(window).EnsureHandle();
            HwndSource.FromHwnd(handle).AddHook(WndProc);
            UpdateHotkeys();
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY && !suspended)
            {
                var conf = Hotkeys.FirstOrDefault(x => (int)x.Type + 1 == wParam.ToInt32());
                if (conf != null)
                {
                    handled = true;
                    HotkeyPressed?.Invoke(conf.Type);
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Unregisters every hotkey and registers each one that has a key again, recording the
        /// outcome in its Registration. Before Start every conf stays Unregistered.
        /// </summary>
        public static void UpdateHotkeys()
        {
            foreach (var conf in Hotkeys)
            {
                if (handle == IntPtr.Zero)
                {
                    conf.Registration = Registration.Unregistered;
                    continue;
                }
                UnregisterHotKey(handle, (int)conf.Type + 1);
                if (conf.Vkc == 0)
                {
                    conf.Registration = Registration.Unregistered;
                }
                else
                {
                    conf.Registration = RegisterHotKey(handle, (int)conf.Type + 1, conf.Mods, conf.Vkc) ? Registration.Registered : Registration.Error;
                }
            }
        }

        /// <summary>
        /// While suspended (a hotkey is being edited) the hotkeys are released so their keys reach
        /// the editor, and presses are ignored; resuming registers them again.
        /// </summary>
        public static void Suspend(bool suspend)
        {
            suspended = suspend;
            if (!suspend)
            {
                UpdateHotkeys();
            }
            else if (handle != IntPtr.Zero)
            {
                foreach (var conf in Hotkeys)
                {
                    UnregisterHotKey(handle, (int)conf.Type + 1);
                }
            }
        }

        public static bool IsDefault(uint mods, uint vkc, HotkeyType type)
        {
            return Defaults.TryGetValue(type, out var value) && value.Mods == mods && value.Vkc == vkc;
        }

        /// <summary>
        /// True when no conf other than except already uses this combination.
        /// </summary>
        public static bool IsKeyComboFree(uint mods, uint vkc, HotkeyConf except)
        {
            return !Hotkeys.Any(x => x != except && x.Mods == mods && x.Vkc == vkc);
        }

        /// <summary>
        /// Puts the default combination back on the conf of this type, or on every conf when all is
        /// true, and returns the conf of this type.
        /// </summary>
        public static HotkeyConf RestoreDefaults(HotkeyType type, bool all)
        {
            foreach (var conf in Hotkeys.Where(x => all || x.Type == type))
            {
                conf.Mods = Defaults[conf.Type].Mods;
                conf.Vkc = Defaults[conf.Type].Vkc;
            }
            return Hotkeys.First(x => x.Type == type);
        }

        /// <summary>
        /// Writes one line per conf: Type=Mods,Vkc.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(HotkeysPath));
            File.WriteAllLines(HotkeysPath, Hotkeys.Select(x => $"{x.Type}={x.Mods},{x.Vkc}"));
        }

        /// <summary>
        /// The defaults, overridden by every line of the saved file that parses.
        /// </summary>
        private static ObservableCollection<HotkeyConf> Load()
        {
            var confs = new ObservableCollection<HotkeyConf>(Defaults.Select(x => new HotkeyConf(x.Key, x.Value.Mods, x.Value.Vkc)));
            if (File.Exists(HotkeysPath))
            {
                foreach (var line in File.ReadAllLines(HotkeysPath))
                {
                    var parts = line.Split('=', ',');
                    var conf = confs.FirstOrDefault(x => x.Type.ToString() == parts[0]);
                    if (conf != null && parts.Length == 3 && uint.TryParse(parts[1], out var mods) && uint.TryParse(parts[2], out var vkc))
                    {
                        conf.Mods = mods;
                        conf.Vkc = vkc;
                    }
                }
            }
            return confs;
        }
    }
}
