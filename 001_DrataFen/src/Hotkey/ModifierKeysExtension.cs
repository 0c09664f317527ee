using System.Windows.Input;

namespace DrataFen.Hotkey
{
    public static class ModifierKeysExtension
    {
        /// <summary>
        /// True when every bit of flag is set in value.
        /// </summary>
        public static bool Has(this ModifierKeys value, ModifierKeys flag)
        {
            return (value & flag) == flag;
        }
    }
}
