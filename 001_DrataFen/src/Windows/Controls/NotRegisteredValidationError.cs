/*
 * Marks a bound value invalid, with the message "Could not register this hotkey", when it is a
 * HotkeyModel whose Registered flag is false; any other value, null included, passes.
 */
using DrataFen.Hotkey;
using System.Globalization;
using System.Windows.Controls;

namespace DrataFen.Windows.Controls
{
    public class NotRegisteredValidationError : ValidationRule
    {

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var hotkeymodel = value as HotkeyModel;
            if (hotkeymodel != null && hotkeymodel.Registered == false)
            {
                return new ValidationResult(false, "Could not register this hotkey");
            }
            return ValidationResult.ValidResult;
        } 
    }
}
