/*
 * Fails with "Please select a category" only when the bound value is null. Any other value passes,
 * even an empty string.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace DrataFen.ValidationRules
{
    public class ZalsavexCategorySelectionRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return new ValidationResult(false, "Please select a category");
            }
            return ValidationResult.ValidResult;
        }
    }
}
