/*
 * Appends a tolerance to a nominal value through an overloaded + operator and produces text for
 * display. An accessor holds either an ISO tolerance type such as "H7", whose deviations come from
 * the parameter macro context, or explicit high and low deviations, together with a display
 * format. Numeric nominals are formatted directly. String nominals get the tolerance added to
 * their last standalone number. Null, blank or "0" nominals give null. GetToleranceString chooses
 * the deviations, and GetToleranceValueString lays them out according to the display format.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;

using SelroLia.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Parameters.Table;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Reporting.Model.Dictionaries.Tolerances;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
	public class ToleranceAccessor<TReference> : MarshalByRefObject where TReference : SelroLia.DOCs.Model.References.Reference
	{
		/// <summary>
		/// Добавление допуска к номинальному значению
		/// </summary>
		/// <param name="nominal">Номинальное значение</param>
		/// <param name="tolerance">Допуск</param>
		/// <returns>Строка с добавленным к номинальному значению допуском</returns>
		public static DynamicType operator +(DynamicType nominal, ToleranceAccessor<TReference> tolerance)
		{
			if (nominal == null || String.IsNullOrWhiteSpace(nominal.ToString()) || (String.Compare(nominal.ToString(), "0", true) == 0))
			{
				return null;
			}

			// Integer and floating type codes are converted to double with the current culture.
			// Strings take the last-number path. Any other code, such as Decimal, UInt64 or
			// Boolean, is returned unchanged.
			switch (nominal.GetTypeCode())
			{
			case TypeCode.SByte:
			case TypeCode.Byte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Int64:
			case TypeCode.Single:
			case TypeCode.Double:
				return GetToleranceString(nominal.ToDouble(CultureInfo.CurrentCulture.NumberFormat), tolerance);
			case TypeCode.String:
				return AddTolerenceToLastNumberInString(nominal.ToString(), tolerance);
			default:
				return nominal;
			}
		}

		private static String GetToleranceString(Double nominal, ToleranceAccessor<TReference> tolerance)
		{
			// Both deviations start at zero, so a tolerance type that cannot be resolved ends up
			// as the plain nominal.
			Double highDeviation = 0, lowDeviation = 0;

			if (!String.IsNullOrEmpty(tolerance.ToleranceType))
			{
				// A type that does not match leaves Litera empty, and the next check rejects it.
				// "H7" gives Litera "H" and Kvalitet "7".
				var toleranceTypeMatch = toleranceTypeRegex.Match(tolerance.ToleranceType);

				if (toleranceTypeMatch != null)
				{
					String toleranceLitera = toleranceTypeMatch.Groups["Litera"].Value;
					if (!String.IsNullOrWhiteSpace(toleranceLitera))
					{
						int toleranceKvalitet;
						if (Int32.TryParse(toleranceTypeMatch.Groups["Kvalitet"].Value, out toleranceKvalitet))
						{
							// Grades above 18 are ignored, even though the regex accepts up to 99,
							// and the deviations stay at zero.
							if (toleranceKvalitet <= 18)
							{
								var toleranceValues = tolerance.StepParameterMacroContext.GetTolerance(nominal, toleranceLitera, toleranceKvalitet);
								// The context's list must have exactly two entries: index 0 is the
								// low deviation and index 1 is the high. Any other count leaves
								// both deviations at zero.
								if (toleranceValues != null && toleranceValues.Count == 2)
								{
									highDeviation = toleranceValues[1];
									lowDeviation = toleranceValues[0];
								}
							}
						}
					}
				}
			}
			else
			{
				// Only accessors built from explicit deviations reach this branch. Their context
				// is null, and it is never used here.
				highDeviation = tolerance.HighDeviation;
				lowDeviation = tolerance.LowDeviation;
			}

			return GetToleranceValueString(tolerance.DisplayFormat, nominal, tolerance.ToleranceType, lowDeviation,
				highDeviation);
		}
		
		public static string GetToleranceValueString(ToleranceDisplayFormat displayFormat, Double nominal,
			string toleranceType, double lowDeviation, double highDeviation)
		{
			// Both deviations zero means no tolerance text at all, only the nominal formatted with
			// the current culture.
			if ((highDeviation == 0) && (lowDeviation == 0))
				return nominal.ToString();

			string toleranceString;

			if (displayFormat == ToleranceDisplayFormat.AllFraction)
			{
				// Nominal 25, type "H7", low 0 and high 0.021 give "25H7(<<+0.021^>>)". The
				// decimal separator follows the current culture.
				toleranceString = "{0}{1}" + GetFractionDeviationsString(lowDeviation, highDeviation, !String.IsNullOrEmpty(toleranceType));

			}
			else if (displayFormat == ToleranceDisplayFormat.AllString)
			{
				// With high 0.021 and low 0, the result is "25H7(+0.021)".
				var stringDeviation = (GetStringDeviationsString(lowDeviation, highDeviation)).Trim();

				toleranceString = "{0}{1}(" + stringDeviation + ")";
			}
			else if (displayFormat == ToleranceDisplayFormat.DeviationsFraction)
			{
				// The type is left out and there are no brackets, so the same values give
				// "25<<+0.021^>>".
				toleranceString = "{0}" + GetFractionDeviationsString(lowDeviation, highDeviation, false);
			}
			else if (displayFormat == ToleranceDisplayFormat.DeviationsString)
			{
				var stringDeviation = (GetStringDeviationsString(lowDeviation, highDeviation)).Trim();

				toleranceString = "{0}(" + stringDeviation + ")";
			}
			else if (displayFormat == ToleranceDisplayFormat.ToleranceZone)
			{
				// Only the nominal and the type are shown, for example "25H7".
				toleranceString = "{0}{1}";
			}
			else
			{
				// если формат неизвестен, принимаем формат всех дробей
				toleranceString = "{0}{1}" + GetFractionDeviationsString(lowDeviation, highDeviation, !String.IsNullOrEmpty(toleranceType));
			}

			return String.Format(toleranceString, nominal, toleranceType);
		}

		private static String GetFractionDeviationsString(Double lowDeviation, Double highDeviation, Boolean useBrackets)
		{
			String deviationString;

			// если допуск относительный, т.е. верхнее предельное отклонение равно нижнему, только со знаком минус,
			// ставим знак плюс-минус и используем значение верхнего предельного отклонения
			if ((highDeviation > 0) && (highDeviation == -lowDeviation))
			{
				deviationString = "(±" + highDeviation.ToString() + ")";
			}
			else
			{
				// Each deviation is written with its sign, and a zero deviation becomes empty, so
				// high 0.021 and low 0 give "(<<+0.021^>>)".
				deviationString = "(<<" + GetDiviationAsString(highDeviation) + "^" + GetDiviationAsString(lowDeviation) + ">>)";
			}

			if (!useBrackets)
			{
				// Without brackets, every parenthesis is removed, so "(±0.1)" becomes "±0.1".
				deviationString = deviationString.Replace("(", String.Empty).Replace(")", String.Empty);
			}

			return deviationString;
		}

		private static String GetStringDeviationsString(Double lowDeviation, Double highDeviation)
		{
			// When one deviation is zero, only the other is written: high 0 and low -0.05 give "
			// -0.05". Callers trim the leading space.
			if (highDeviation == 0)
				return " " + GetDiviationAsString(lowDeviation);

			if (lowDeviation == 0)
				return " " + GetDiviationAsString(highDeviation);

			if ((highDeviation > 0) && (highDeviation == -lowDeviation))
				return "±" + highDeviation.ToString();
			else
				return " " + GetDiviationAsString(highDeviation) + "; " + GetDiviationAsString(lowDeviation);
		}

		private static String GetDiviationAsString(Double deviation)
		{
			// Zero gives an empty string, a positive value gets an explicit '+', and a negative
			// value keeps its own '-'.
			if (deviation == 0)
				return String.Empty;
			else if (deviation > 0)
				return String.Format("{0}{1}", "+", deviation);
			else
				return deviation.ToString();
		}

		private static String AddTolerenceToLastNumberInString(String sourceString, ToleranceAccessor<TReference> tolerance)
		{
			// Only numbers that stand alone, bounded by whitespace or the ends of the string, are
			// found. In "M10 x 30" only "30" qualifies, because "10" follows a letter.
			var lastNumberMatches = numberRegex.Matches(sourceString);

			if (lastNumberMatches.Count != 0)
			{
				var numberString = new StringBuilder(sourceString);

				var foundNumber = lastNumberMatches[lastNumberMatches.Count - 1];
				// Removing and then inserting at the same index replaces only that number and
				// keeps the text on both sides.
				numberString.Remove(foundNumber.Index, foundNumber.Length);
				numberString.Insert(foundNumber.Index,
					GetToleranceString(Double.Parse(foundNumber.Value), tolerance));

				return numberString.ToString();
			}

			// A string with no standalone number is returned unchanged.
			return sourceString;
		}

        public override Object InitializeLifetimeService()
        {
            return null;
        }

        public override string ToString()
        {
            // Converting the accessor to text gives a localized message that includes the
            // tolerance type.
            return String.Format(Messages.ToleranceErrorUsing, this.ToleranceType);
        }

        /// <summary>
        /// The decimal separator is read once, when the type is initialised, so a later change of
        /// culture does not affect this regex.
        /// </summary>
        private static readonly Regex numberRegex =
			new Regex("((?<=(^|\\s))[0-9]+(\\" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "[0-9]+)?(?=(\\s|$)))", RegexOptions.ExplicitCapture);

		/// <summary>
		/// It matches one to three Latin or Cyrillic letters followed by one or two digits. The
		/// pattern is not anchored, so the first such run anywhere in the type is used.
		/// </summary>
		private static readonly Regex toleranceTypeRegex = new Regex(@"(?<Litera>[a-zA-Zа-яА-Я]{1,3})(?<Kvalitet>[0-9]{1,2})");

		#region Constructor

		public ToleranceAccessor(String toleranceType, ParameterMacroContext<TReference> stepParameterMacroContext, ToleranceDisplayFormat displayFormat)
		{
			ToleranceType = toleranceType;
			// A null context throws. When the display format is Default, the context's default
			// display format is used instead.
			StepParameterMacroContext = stepParameterMacroContext ?? throw new ArgumentNullException("stepParameterMacroContext");

			// при указанном отсутствии формата отображения используем общий
			DisplayFormat = (displayFormat == ToleranceDisplayFormat.Default) ? stepParameterMacroContext.DefaultToleranceDisplayFormat : displayFormat;
		}

		/// <summary>
		/// This constructor sets no context and no tolerance type, and it keeps Default as given,
		/// which the layout code then treats as all-fraction.
		/// </summary>
		public ToleranceAccessor(Double highDeviation, Double lowDeviation, ToleranceDisplayFormat displayFormat)
		{
			LowDeviation = lowDeviation;
			HighDeviation = highDeviation;
			DisplayFormat = displayFormat;
		}

		#endregion
		#region Properties

		/// <summary>
		/// The setters are private, so these values are set only by the constructors.
		/// </summary>
		public Double HighDeviation { get; private set; }

		public Double LowDeviation { get; private set; }

		public ParameterMacroContext<TReference> StepParameterMacroContext { get; private set; }

		public String ToleranceType { get; private set; }

		public ToleranceDisplayFormat DisplayFormat { get; private set; }

		#endregion
	}
}
