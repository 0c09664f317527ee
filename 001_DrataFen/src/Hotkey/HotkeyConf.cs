namespace DrataFen.Hotkey
{
    /// <summary>
    /// One stored hotkey: the action, the Win32 modifier mask (Alt 1, Control 2, Shift 4, Win 8)
    /// and the virtual-key code, plus how its registration went.
    /// </summary>
    public class HotkeyConf
    {
        public HotkeyType Type { get; }
        public uint Mods { get; set; }
        public uint Vkc { get; set; }
        public Registration Registration { get; set; }

        public HotkeyConf(HotkeyType type, uint mods, uint vkc)
        {
            Type = type;
            Mods = mods;
            Vkc = vkc;
        }
    }
}
