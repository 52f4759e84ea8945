/*
 * Turns parameter values into display strings through the ICustomFormatter contract. The explicit
 * interface method unwraps a Parameter to its Value and passes it to a virtual Format. Each
 * subclass overrides Format for its own value types and falls back to the base for anything else;
 * the base gives empty text for null, uses IFormattable with the given format and provider, or
 * calls ToString. The floating-point formatter reads a pipe-separated option string and, when the
 * provider is a ParameterInfo, takes its decimal places and unit from it and uses it to look up
 * other units. Its two fields are reset at the start of each call and read by GetFormatString
 * later in that same call.
 */
using System;
using System.Globalization;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class ParameterFormatter : ICustomFormatter
	{
		public ParameterFormatter()
		{
		}

		string ICustomFormatter.Format(string format, object arg, IFormatProvider formatProvider)
		{
			// Unwrapping here means every override receives the raw value, never the Parameter
			// wrapper.
			if (arg != null && arg is Parameter)
			{
				arg = ((Parameter)arg).Value;
			}

			return this.Format(format, arg, formatProvider);
		}

		/// <summary>
		/// Shared fallback: null becomes an empty string, and IFormattable values get both the
		/// format and the provider.
		/// </summary>
		protected virtual string Format(string format, object arg, IFormatProvider formatProvider)
		{
			if (arg == null)
			{
				return String.Empty;
			}

			if (arg is IFormattable)
			{
				return ((IFormattable)arg).ToString(format, formatProvider);
			}

			return arg.ToString();
		}

        /// <summary>
        /// Wraps ParameterInfo.Format in a composite format item; for example, Format "dd.MM.yyyy"
        /// gives "{0:dd.MM.yyyy}". Of the formatters here, only DateTimeParameterFormatter reaches
        /// this version.
        /// </summary>
        protected virtual string GetFormatString(ParameterInfo info)
        {
            return @"{0:" + info.Format + @"}";
        }
    }

    internal class IntegerParameterFormatter : ParameterFormatter
    {
        public IntegerParameterFormatter()
        {
        }

        protected override string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Only these four signed types are handled; unsigned integers and other types go to
            // the base.
            if (arg is byte || arg is short || arg is int || arg is long)
            {
                // A writable culture built from the current LCID, with user overrides on, so the
                // group separator can change without touching the current culture.
                var numberFormat = new CultureInfo(CultureInfo.CurrentCulture.LCID, true);
                numberFormat.NumberFormat.NumberGroupSeparator = String.Empty;

                // Only the exact format "G" turns on grouping: 1234567 prints as "1 234 567", and
                // otherwise as "1234567". Any other format text is ignored, and N0 always drops
                // decimals.
                if (format == @"G")
                {
                    numberFormat.NumberFormat.NumberGroupSeparator = @" ";
                }

                return String.Format(numberFormat, @"{0:N0}", arg);
            }

            return base.Format(format, arg, formatProvider);
        }
    }

    internal class FloatPointParameterFormatter : ParameterFormatter
    {
        /// <summary>
        /// Set by the 'E' option and read by GetFormatString, which takes no option string of its
        /// own.
        /// </summary>
        private bool _exponentialView;
        private int _exponentialPrecision;

        public FloatPointParameterFormatter()
        {
        }

        protected override string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg is float || arg is double || arg is decimal)
            {
                // Null when the provider is not a ParameterInfo; in that case the default mantissa
                // length is used and no unit work is done.
                var info = formatProvider as ParameterInfo;
                var info2 = info != null;

                // Cloned so the option changes below stay local to this call.
                var nfi = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();

                int unitId = 0;
                double precision = 0;
                var leaveZeroChars = true;
                string stringUnit = null;
                var propertyDecimalPlaces = info2 ? info.DecimalPlaces : ParameterType.DefaultMantissaLength;

                SetNumberDecimalDigits(nfi, propertyDecimalPlaces);
                nfi.NumberGroupSeparator = string.Empty;

                // Reset on every call so an 'E' option from an earlier value does not carry over.
                _exponentialView = false;
                _exponentialPrecision = 0;

                if (!string.IsNullOrEmpty(format))
                {
                    // Options are separated by '|', for example "N2|G|Z". Empty entries are
                    // dropped, so property[0] always exists.
                    var properties = format.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var property in properties)
                    {
                        switch (property[0])
                        {
                            // "E" uses exponent precision 0, and "E3" sets it to 3. Text after the
                            // letter that is not a number makes Int32.Parse throw.
                            case 'E':
                            case 'e':
                                _exponentialView = true;

                                if (property.Length > 1)
                                {
                                    _exponentialPrecision = Int32.Parse(property.Substring(1));
                                }

                                break;

                            // Keeps trailing zeros, which are trimmed by default.
                            case 'Z':
                            case 'z':
                                leaveZeroChars = false;
                                break;

                            // Sets a rounding step; see ParsePrecision for how the text after the
                            // letter is read.
                            case 'P':
                            case 'p':
                                precision = ParsePrecision(property);
                                break;

                            // Upper-case U also adds a unit label and then falls through to read
                            // the target unit id. Lower-case u converts the value without a label.
                            case 'U':
                                if (info2 && info.Unit != null)
                                {
                                    stringUnit = info.Unit.ShortName;
                                }
                                goto case 'u';

                            case 'u':
                                if (property.Length > 1)
                                {
                                    unitId = int.Parse(property.Substring(1));
                                }

                                break;

                            // Overrides the decimal places taken from ParameterInfo. Values
                            // outside 0..99 are ignored by SetNumberDecimalDigits.
                            case 'N':
                            case 'n':
                                if (property.Length > 1)
                                {
                                    SetNumberDecimalDigits(nfi, Int32.Parse(property.Substring(1)));
                                }
                                break;

                            case 'G':
                            case 'g':
                                nfi.NumberGroupSeparator = " ";
                                break;

                            // Only the first character after S is used, so "S," makes the comma
                            // the decimal separator.
                            case 'S':
                            case 's':
                                if (property.Length > 1)
                                {
                                    SetNumberDecimalSeparator(nfi, property.Substring(1, 1));
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }

                // Conversion needs a ParameterInfo, a non-zero target id, a source unit and an id
                // that differs from it.
                if (info2 && (unitId != 0) && (info.Unit != null) && (info.Unit.Id != unitId))
                {
                    var newUnit = info.Group.Connection.References.Units.Find(unitId);
                    // An id that is not found leaves both the value and the label unchanged.
                    if (newUnit != null)
                    {
                        // The converted value is a double from here on, whatever the original
                        // numeric type.
                        arg = SelroLia.DOCs.Model.References.Units.UnitReference.Convert(Convert.ToDouble(arg), info.Unit, newUnit);

                        // The label follows the new unit only when upper-case U asked for one.
                        if (stringUnit != null)
                        {
                            stringUnit = newUnit.ShortName;
                        }
                    }
                }

                // Rounds to the nearest multiple of the step. For example, 3.14159 with step 0.01
                // gives Round(314.159) = 314, so 3.14 (subject to double error). Math.Round here
                // uses banker's rounding at midpoints.
                if (Math.Abs(precision) > Double.Epsilon)
                {
                    arg = Math.Round(Convert.ToDouble(arg) / precision) * precision;
                }

                // Digits and separators come from nfi. This class ignores info in GetFormatString;
                // PercentParameterFormatter supplies a P pattern instead.
                var result = String.Format(nfi, this.GetFormatString(info), arg);

                // Trailing zeros are trimmed only when the result is not exponential and contains
                // a decimal separator. With three digits, 2.500 becomes "2.5" and 2.000 becomes
                // "2".
                if (leaveZeroChars && !_exponentialView && (result.Contains(nfi.NumberDecimalSeparator)))
                {
                    // A trailing percent sign is removed first so the zeros before it can be
                    // trimmed, then put back. For example, "12.50%" becomes "12.5%".
                    bool percentEnd = result.EndsWith(nfi.PercentSymbol);

                    if (percentEnd)
                    {
                        result = result.Substring(0, result.Length - nfi.PercentSymbol.Length);
                    }

                    result = result.TrimEnd('0');
                    if (result.EndsWith(nfi.NumberDecimalSeparator))
                    {
                        result = result.Substring(0, result.Length - nfi.NumberDecimalSeparator.Length);
                    }

                    if (percentEnd)
                    {
                        result += nfi.PercentSymbol;
                    }
                }

                if (stringUnit != null)
                {
                    // The unit label follows the number after a single space, for example "2.5
                    // kg".
                    return result + " " + stringUnit;
                }

                return result;
            }

            return base.Format(format, arg, formatProvider);
        }

        /// <summary>
        /// A bare "P" and unparseable text both give 0.001. The current culture is tried before the
        /// invariant culture.
        /// </summary>
        private static double ParsePrecision(string property)
        {
            if (property.Length == 1)
            {
                return 0.001;
            }

            var text = property.Substring(1);
            double value;

            if (Double.TryParse(text, out value))
            {
                return value;
            }

            if (Double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }

            return 0.001;
        }

        /// <summary>
        /// _exponentialPrecision 3 gives "{0:e3}", for example "1.235e+004". Without exponent view,
        /// N uses NumberDecimalDigits from nfi.
        /// </summary>
        protected override string GetFormatString(ParameterInfo info)
        {
            if (_exponentialView)
            {
                return string.Format(@"{{0:e{0}}}", _exponentialPrecision);
            }

            return @"{0:N}";
        }

        /// <summary>
        /// Values outside 0..99 are ignored, so the earlier digit count stays in effect.
        /// </summary>
        protected virtual void SetNumberDecimalDigits(NumberFormatInfo numberFormat, int number)
        {
            if (number >= 0 && number <= 99)
            {
                numberFormat.NumberDecimalDigits = number;
            }
        }

        protected virtual void SetNumberDecimalSeparator(NumberFormatInfo numberFormat, string separator)
        {
            numberFormat.NumberDecimalSeparator = separator;
        }
    }

    /// <summary>
    /// Reuses the whole option pipeline but formats with P, which multiplies the value by 100.
    /// </summary>
    internal class PercentParameterFormatter : FloatPointParameterFormatter
    {
        public PercentParameterFormatter()
        {
        }

        protected override string GetFormatString(ParameterInfo info)
        {
            return @"{0:P}";
        }

        /// <summary>
        /// Redirects both the default digit count and the N option to the percent digits.
        /// </summary>
        protected override void SetNumberDecimalDigits(NumberFormatInfo numberFormat, int number)
        {
            if (number >= 0 && number <= 99)
            {
                numberFormat.PercentDecimalDigits = number;
            }
        }

        /// <summary>
        /// NumberDecimalSeparator is set too because the trimming step in the base class looks for
        /// that separator, not the percent one.
        /// </summary>
        protected override void SetNumberDecimalSeparator(NumberFormatInfo numberFormat, string separator)
        {
            numberFormat.PercentDecimalSeparator = separator;
            numberFormat.NumberDecimalSeparator = separator;
        }
    }

    internal class ByteArrayParameterFormatter : ParameterFormatter
    {
        public ByteArrayParameterFormatter()
        {
        }

        protected override string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Anything that is not a byte array, null included, goes to the base.
            if (arg == null || !(arg is byte[]))
            {
                return base.Format(format, arg, formatProvider);
            }

            // Byte content is never shown, only a bracketed resource text.
            return String.Format("[{0}]", Resources.Strings.Texts.GeneralTypeBinary);
        }
    }

    internal class BooleanParameterFormatter : ParameterFormatter
    {
        public BooleanParameterFormatter()
        {
        }

        protected override string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Booleans become the localized yes or no text, and format is ignored.
            if (arg is bool)
            {
                if ((bool)arg == false)
                {
                    return Resources.Strings.Texts.NoText;
                }

                return Resources.Strings.Texts.YesText;
            }

            return base.Format(format, arg, formatProvider);
        }
    }

    internal class IconParameterFormatter : ParameterFormatter
    {
        public IconParameterFormatter()
        {
        }

        protected override string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg is IconImage && arg != null)
            {
                return String.Format("[{0}]", Resources.Strings.Texts.Icon);
            }

            return base.Format(format, arg, formatProvider);
        }
    }

    internal class BitmapParameterFormatter : ParameterFormatter
    {
        public BitmapParameterFormatter()
        {
        }

        protected override string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg is System.Drawing.Bitmap && arg != null)
            {
                return String.Format("[{0}]", Resources.Strings.Texts.ImageParameterTypeText);
            }

            return base.Format(format, arg, formatProvider);
        }
    }

    internal class DateTimeParameterFormatter : ParameterFormatter
    {
        public DateTimeParameterFormatter()
        {
        }

        protected override string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // This path runs only when no format is given and the provider is a ParameterInfo; the
            // pattern then comes from ParameterInfo.Format and String.Format uses the current
            // culture. A DateTime with an explicit format goes to the base.
            if (String.IsNullOrEmpty(format) && (arg is DateTime) && (formatProvider is ParameterInfo))
            {
                return String.Format(this.GetFormatString((ParameterInfo)formatProvider), arg);
            }

            return base.Format(format, arg, formatProvider);
        }
    }

    internal class ClassParameterFormatter : ParameterFormatter
    {
        public ClassParameterFormatter()
        {
        }

        protected override string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // A format such as "a:Mass|N2" picks the attribute named Mass and formats its value
            // with "N2".
            if (!String.IsNullOrEmpty(format) && format.StartsWith(@"a:") && arg is SelroLia.DOCs.Model.Classes.ClassObject)
            {
                var attributeName = format.Substring(2);

                var index = attributeName.IndexOf('|');
                // Index > 0 means a '|' at position 0 is not treated as a separator. With no
                // suffix the value is formatted with a null format.
                if (index > 0)
                {
                    format = attributeName.Substring(index + 1);
                    attributeName = attributeName.Substring(0, index);
                }
                else
                {
                    format = null;
                }

                var classObject = (SelroLia.DOCs.Model.Classes.ClassObject)arg;
                SelroLia.DOCs.Model.Classes.ClassObjectAttribute attribute;

                // The attribute name is tried first; if it fails, the first attribute whose
                // Caption matches exactly (case-sensitive) is used. If neither matches, the result
                // is empty text.
                if (!classObject.Attributes.TryGetAttribute(attributeName, out attribute))
                {
                    attribute = classObject.Attributes.FirstOrDefault(a => String.Compare(attributeName, a.Caption, false) == 0);
                    if (attribute == null)
                    {
                        return string.Empty;
                    }
                }

                // The attribute value is formatted by the base fallback, not by a type-specific
                // formatter.
                arg = attribute.Value;
            }

            return base.Format(format, arg, formatProvider);
        }
    }
}
