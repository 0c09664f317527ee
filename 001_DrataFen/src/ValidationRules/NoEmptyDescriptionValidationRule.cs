/*
 * WPF validation rule for description text. Null or empty fails, and more than 4000 characters
 * fails, so 4000 characters passes and 4001 fails. Text of only spaces passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DrataFen.ValidationRules
{
    class NoEmptyDescriptionValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var description = (string)value;

            if (string.IsNullOrEmpty(description))
            {
                return new ValidationResult(false, "Description cannot be empty");
            }
            if (description.Length > 4000)
            {
                return new ValidationResult(false, "Description cannot be longer than 4000 characters");
            }
            return ValidationResult.ValidResult;
        }
    }
}
