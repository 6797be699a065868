/*
 * Fails validation for any value whose string form is empty and gives the plugin's
 * RequiredValidationRule resource text as the error; every other value passes.
 */
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);
            // Null is read as an empty string, so it fails too.
            object str = value ?? string.Empty;
            if (str.ToString().Length <= 0)
            {
                result = new ValidationResult(false, Resources.Resource.RequiredValidationRule);
            }
            return result;
        }
    }
}
