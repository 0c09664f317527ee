/*
 * Lets code-behind show and clear WPF validation errors on controls that have no data binding of
 * their own. ValidationMarkInvalid binds SelectedItem (on RadAutoCompleteBox) or Text (on TextBox)
 * to a "CodeBehind" path if it is not already bound. It then marks that binding invalid with an
 * error that carries the message. ValidationClear reverses this: it clears the error, removes the
 * binding and writes back the value the control showed. EmptyDataContext offers a CodeBehind
 * property that can never supply a value, and ValidationClear removes it from DataContext when
 * present.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace DrataFen.ValidationRules
{
    public class EmptyDataContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Both accessors throw FormatException, so no real value can pass through this property.
        /// With ValidatesOnExceptions, a write becomes a validation error.
        /// </summary>
        public object CodeBehind { get { throw new FormatException(); } set { throw new FormatException(); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
    public class EmptyValidationRule : ValidationRule
    {

        /// <summary>
        /// Always fails with an empty message. It is only the rule object that ValidationError
        /// needs, because Validation.MarkInvalid sets the error directly.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            return new ValidationResult(false, string.Empty);
        }
    }
    public static class RadComboboxValidation
    {
        public static void ValidationMarkInvalid(RadAutoCompleteBox textBox, string errorContent)
        {
            DependencyProperty dependencyProperty = RadAutoCompleteBox.SelectedItemProperty;
            // An existing binding is reused, so only the first call installs the CodeBehind
            // binding.
            if (!BindingOperations.IsDataBound(textBox, dependencyProperty))
            {
                // FallbackValue keeps the current selection shown while the "CodeBehind" path
                // yields no value.
                Binding binding = new Binding("CodeBehind")
                {
                    FallbackValue = textBox.SelectedItem,
                    ValidatesOnExceptions = true
                };
                BindingOperations.SetBinding(textBox, dependencyProperty, binding);
            }
            var bindingExpression = textBox.GetBindingExpression(RadAutoCompleteBox.SelectedItemProperty);
            // errorContent is used for both the content and the exception message, so a template
            // that shows either one shows the same text.
            var ValidationError = new ValidationError(new EmptyValidationRule(), bindingExpression, errorContent, new Exception(errorContent));
            Validation.MarkInvalid(bindingExpression, ValidationError);
        }

        public static void ValidationClear(RadAutoCompleteBox textBox)
        {
            // Any exception here is swallowed, so the method never throws and may stop partway
            // through.
            try
            {
                DependencyProperty dependencyProperty = RadAutoCompleteBox.SelectedItemProperty;
                // A control with no binding on this property is left untouched.
                if (BindingOperations.IsDataBound(textBox, dependencyProperty))
                {
                    // The value is read before ClearBinding and written back after, because
                    // removing the binding resets the property.
                    var item = textBox.SelectedItem;
                    Validation.ClearInvalid(textBox.GetBindingExpression(RadAutoCompleteBox.SelectedItemProperty));
                    BindingOperations.ClearBinding(textBox, dependencyProperty);
                    textBox.SelectedItem = item;
                    // Only an EmptyDataContext is cleared; any other DataContext is left in place.
                    if (textBox.DataContext is EmptyDataContext empty)
                    {
                        textBox.DataContext = null;
                    }
                }
            }
            catch (Exception _exception) { }
        }


        /// <summary>
        /// Same steps as the RadAutoCompleteBox overload, applied to TextBox.Text.
        /// </summary>
        public static void ValidationMarkInvalid(TextBox textBox, string errorContent)
        {
            DependencyProperty dependencyProperty = TextBox.TextProperty;
            if (!BindingOperations.IsDataBound(textBox, dependencyProperty))
            {
                Binding binding = new Binding("CodeBehind")
                {
                    FallbackValue = textBox.Text,
                    ValidatesOnExceptions = true
                };
                BindingOperations.SetBinding(textBox, dependencyProperty, binding);
            }
            var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            var ValidationError = new ValidationError(new EmptyValidationRule(), bindingExpression, errorContent, new Exception(errorContent));
            Validation.MarkInvalid(bindingExpression, ValidationError);
        }

        /// <summary>
        /// Same steps as the RadAutoCompleteBox overload: the text is saved, the binding removed,
        /// and the text restored.
        /// </summary>
        public static void ValidationClear(TextBox textBox)
        {
            try
            {
                DependencyProperty dependencyProperty = TextBox.TextProperty;
                if (BindingOperations.IsDataBound(textBox, dependencyProperty))
                {
                    var item = textBox.Text;
                    Validation.ClearInvalid(textBox.GetBindingExpression(TextBox.TextProperty));
                    BindingOperations.ClearBinding(textBox, dependencyProperty);
                    textBox.Text = item;
                    if (textBox.DataContext is EmptyDataContext empty)
                    {
                        textBox.DataContext = null;
                    }
                }
            }
            catch (Exception _exception) { }
        }
    }
}
