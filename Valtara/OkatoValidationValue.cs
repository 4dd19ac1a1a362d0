/*
 * WPF validation rule for the Okato box: null, empty, non-string or non-eleven-character input
 * fails, eleven characters pass only if all are digits, and the error content is always null.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Valtara
{
	public class OkatoValidationValue : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			string currentOkato = value as string;
			if (string.IsNullOrEmpty(currentOkato))
				return new ValidationResult(false, null);
			if (currentOkato.Length != 11)
				return new ValidationResult(false, null);

			long number = 0;
			// Eleven digits, for example "45286555000"; no sign or spaces.
			return new ValidationResult(long.TryParse(currentOkato, NumberStyles.None, CultureInfo.InvariantCulture, out number), null);
		}



		public delegate void ValidationEnded(bool isValid);
	}
}
