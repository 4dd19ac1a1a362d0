using System.Globalization;
using System.Windows.Controls;

namespace Valtara
{
	public class OkatoValidationValue : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// An empty or null value fails here, so this code is required, unlike the optional
			// OKTMO code.
			string currentOkato = value as string;
			if (string.IsNullOrEmpty(currentOkato))
				return new ValidationResult(false, null);
			if (currentOkato.Length != 11)
				return new ValidationResult(false, null);

			long longected = 0;
			// Eleven characters that parse as a long, for example "45286555000"; a sign or
			// surrounding spaces could still pass TryParse.
			return new ValidationResult(long.TryParse(currentOkato, out longected), null);
		}



		public delegate void ValidationEnded(bool isValid);
	}
}
