/*
 * Turns a date-time offset into readable text: each positive component, from years down to
 * seconds, becomes a localized fragment, and the fragments are joined with commas. Years and days
 * pick a singular, plural or genitive resource format by count; months pass the same short format
 * for all three forms.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Parameters
{
	public static class DateTimeParameterOffsetExtensions
	{
		public static string GetDisplayText(DateTimeParameterOffset value, string nullText = "")
		{
			List<string> components = new List<string>(6);

			if (value.Years > 0)
				components.Add(GetDateUnitString(value.Years, Texts.YearsSingular, Texts.YearsPlural, Texts.YearsGenitive));
			if (value.Months > 0)
				components.Add(GetDateUnitString(value.Months, Texts.MonthsShort, Texts.MonthsShort, Texts.MonthsShort));
			if (value.Days > 0)
				components.Add(GetDateUnitString(value.Days, Texts.DaysSingular, Texts.DaysPlural, Texts.DaysGenitive));

			if (value.Hours > 0)
				components.Add(string.Format(Texts.HoursShort, value.Hours));
			if (value.Minutes > 0)
				components.Add(string.Format(Texts.MinutesShort, value.Minutes));
			if (value.Seconds > 0)
				components.Add(string.Format(Texts.SecondsShort, value.Seconds));

			// Zero or negative components are all skipped, so an offset with nothing positive
			// yields nullText.
			if (components.Count <= 0)
				return nullText;

			return string.Join(", ", components);
		}

		public static string GetDateUnitString(double unitValue, string singular, string plural, string genitive)
		{
			double value = Math.Abs(unitValue);

			// A fractional count, such as 1.5, always takes the genitive form.
			if ((value % 1) > 0)
				return string.Format(genitive, unitValue);

			// Above 100 only the last two digits matter: 121 becomes 21, which ends in 1 and takes
			// the singular form, while 100 itself ends in 0 and takes the plural.
			if (value > 100)
				value %= 100;

			if (value <= 4)
			{
				if (value == 0)
					return string.Format(plural, unitValue);
				else if (value == 1)
					return string.Format(singular, unitValue);
				else
					return string.Format(genitive, unitValue);
            }
			else if (value > 4 && value < 21)
			{
				return string.Format(plural, unitValue);
            }
			else
			{
				if (value % 10 == 0)
					return string.Format(plural, unitValue);
				else if (value % 10 == 1)
					return string.Format(singular, unitValue);
				else if (value % 10 <= 4)
					return string.Format(genitive, unitValue);
				else
					return string.Format(plural, unitValue);
            }
        }
	}
}
