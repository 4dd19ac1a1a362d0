/*
 * WPF validation rule for the Oktmo box: empty input passes as optional, otherwise it needs
 * exactly ten characters made of eight digits and two spaces.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Valtara
{
	public class OktmoValidationValue : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			var currentOktmo = value as string;
			if (string.IsNullOrEmpty(currentOktmo))
				return new ValidationResult(true, null);
			if (currentOktmo.Length != 10)
				return new ValidationResult(false, null);

			// The spaces may sit anywhere: "45 286 555" and "45286555  " both reduce to eight
			// digits and pass, and eight digits always fit in an int.
			var withoutSpaces = currentOktmo.Replace(" ", "");
			if (withoutSpaces.Length != 8)
				return new ValidationResult(false, null);

			var number = 0;
			return new ValidationResult(int.TryParse(withoutSpaces, NumberStyles.None, CultureInfo.InvariantCulture, out number), null);

		}
	}
}
