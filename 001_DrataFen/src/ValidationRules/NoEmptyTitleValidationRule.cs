/*
 * Same checks as the description rule but with a 500-character limit: 500 passes and 501 fails. A
 * title of only spaces passes, since only null and empty are rejected.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DrataFen.ValidationRules
{
    class NoEmptyTitleValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var title = (string)value;

            if (string.IsNullOrEmpty(title))
            {
                return new ValidationResult(false, "Title cannot be empty");
            }
            if (title.Length > 500)
            {
                return new ValidationResult(false, "Title cannot be longer than 500 characters");
            }
            return ValidationResult.ValidResult;
        }
    }
}
