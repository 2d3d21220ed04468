/*
 * Validation rule that fails a string not matching Pattern; non-string or null input, or a null
 * Pattern, always passes.
 */
using System.Windows.Controls;
using System.Globalization;
using System.Text.RegularExpressions;

namespace item.FenriVo.Wpf.ValidationRules
{
    public class RegexValidationRule : ValidationRule
    {
        public string Pattern { get; set; }

        public override ValidationResult Validate(
            object value, CultureInfo cultureInfo)
        {
            string inputString = value as string;

            // IsMatch succeeds if the pattern matches anywhere in the input, unless Pattern itself
            // uses ^ and $ anchors.
            if (inputString != null && Pattern != null && !Regex.IsMatch(inputString, Pattern))
                return new ValidationResult(false, null);

            return ValidationResult.ValidResult;
        }
    }
}
