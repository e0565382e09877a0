/*
 * Validates a bound value by matching its string form against Pattern, reporting ErrorMessage, or
 * a default text when that is null or empty, on failure.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace CyvaVio.Desktop.SDK.UI
{
    public class RegexValidationRule : ValidationRule
    {
        private const string DefaultErrorMessage = "The value is not a valid";

        private string errorMessage;
        private string pattern;
        private Regex regex;

        public string Pattern
        {
            get
            {
                return pattern;
            }
            set
            {
                pattern = value;
                // The regex is rebuilt on every set; ExplicitCapture makes only named groups
                // capture, and an invalid pattern throws here rather than during validation.
                regex = new Regex(pattern, RegexOptions.ExplicitCapture);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
            }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Match succeeds on any matching substring, so a pattern such as \d+ accepts "a1"
            // unless it is anchored with ^ and $; a null value always fails.
            return value != null && regex.Match(value.ToString()).Success
                ? new ValidationResult(true, null)
                : new ValidationResult(false, string.IsNullOrEmpty(errorMessage) ? DefaultErrorMessage : errorMessage);
        }
    }
}
