/*
 * WPF validation rules for text input: one accepts any string that parses as an int, the other
 * only integers from 0 to 9999.
 */
namespace Shoozla {
  using System;
using System.Windows.Controls;
using System.Globalization;
using System.Windows;

  public class IntegerValidationRule : ValidationRule {
    public override ValidationResult Validate(object value,
        CultureInfo cultureInfo) {
      // A value that is not a string becomes null, which TryParse rejects, so it fails validation.
      String str = value as String;
      int i = 0;
      bool isNumber = int.TryParse(str, out i);
      if (!isNumber) {
        return new ValidationResult(false, "Not a number");
      } else {
        return ValidationResult.ValidResult;
      }
    }
  }

  public class YearValidationRule : ValidationRule {
    public override ValidationResult Validate(object value,
        CultureInfo cultureInfo) {
      String str = value as String;
      int i = 0;
      bool isNumber = int.TryParse(str, out i);
      // For example, "-5" and "12345" both parse but fail here.
      if (isNumber && (i >= 0 && i <= 9999)) {
        return ValidationResult.ValidResult;
      } else
        return new ValidationResult(false, "Not a valid year");
    }
  }
}
