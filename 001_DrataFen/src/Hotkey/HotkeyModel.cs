/*
 * Holds a WPF key, its modifier flags and two flags the editor shows beside it: whether the hotkey
 * is registered and whether it matches the default. ToString turns the key and modifiers into the
 * label text.
 */
using System.Text;
using System.Windows.Input;

namespace DrataFen.Hotkey
{
    /// <summary>
    /// A hotkey as the editor shows it, for example "Ctrl+Shift+H".
    /// </summary>
    public class HotkeyModel
    {
        public Key Key { get; }
        public ModifierKeys Modifiers { get; }
        public bool Registered { get; }
        public bool IsDefault { get; }

        public HotkeyModel(Key key, ModifierKeys modifiers, bool registered, bool isDefault)
        {
            Key = key;
            Modifiers = modifiers;
            Registered = registered;
            IsDefault = isDefault;
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            // Modifiers always come out in the order Ctrl, Alt, Shift, Win, whatever order the
            // flags were set in. With no modifiers only the key name is written, so Key.F9 gives
            // "F9".
            if (Modifiers.Has(ModifierKeys.Control))
            {
                text.Append("Ctrl+");
            }
            if (Modifiers.Has(ModifierKeys.Alt))
            {
                text.Append("Alt+");
            }
            if (Modifiers.Has(ModifierKeys.Shift))
            {
                text.Append("Shift+");
            }
            if (Modifiers.Has(ModifierKeys.Windows))
            {
                text.Append("Win+");
            }
            text.Append(Key);
            return text.ToString();
        }
    }
}
