/*
 * Rejects a bound WPF field value unless it is a non-empty string, with a fixed error message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
  /// <summary>
  /// Required rule for validation.
  /// </summary>
  public class RequiredValidationRule : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      // The "as" cast turns non-string values into an empty string, so they fail too.
      if (value == null || (value as string ?? string.Empty).Length == 0)
        return new ValidationResult(false, "Do not leave this field empty!");

      return new ValidationResult(true, null);
    }
  }
}
