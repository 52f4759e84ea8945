using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
	/// <summary>
	/// Класс, реализующий вспомогательные методы для объектной модели справочника нвп
	/// </summary>
	public static class TechnologyExtensions
	{
		/// <summary>
		/// Извлечение числа из строки по его порядковому номеру
		/// </summary>
		/// <param name="value">Исходная строка</param>
		/// <param name="position">Порядковый номер в строке</param>
		public static object Число(this string value, int position)
		{
			// Matches whole numbers and numbers with one fractional part after either '.' or ',';
			// signs are not captured, so "-5" yields 5.
			MatchCollection matches = Regex.Matches(value, @"[0-9]+((\.|,)[0-9]+){0,1}");

			// Position is 1-based: "d 12,5 x 40" with position 2 gives 40.0, and position 0 or any
			// position past the last match gives null.
			if (position <= 0 || position > matches.Count)
			{
				return null;
			}
			double result = 0;
			// A comma becomes a dot so that "12,5" parses as 12.5 under the invariant culture.
			if (double.TryParse(matches[position - 1].Value.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out result))
			{

				return result;
			}
			return null;
		}
	}
}
