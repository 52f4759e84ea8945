/*
 * Defines the date, time and combined date-time parameter types on a shared base that fixes their
 * storage size, CLR type, value bounds, text parsing and parameter creation. Each concrete type
 * adds only its display name, type id and the comparison operators that it offers. Values are read
 * from text through a chain of culture-aware attempts, whereas default values are parsed as
 * offsets rather than fixed moments. The with-offset variant reports itself as unsupported and
 * offers no operators.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

using Texts = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal abstract class DateTimeParameterTypeBase : ParameterType
	{
		public override int MaxSize
		{
			get
			{
				return 8;
			}
		}
		public override Type LanguageType
		{
			get
			{
				return typeof(DateTime);
			}
		}
		public override object DefaultValue
		{
			get
			{
				// A new offset object is returned on every read, so no default instance is shared
				// between callers.
				return new DateTimeParameterOffset();
			}
		}

		#region Обратная совместимость
		// В предыдущей версии типы DateTimeParameterTypeBase не было, и у них не было общего предка.
		// Там свойство IsDateTime было для всех типов, и возвращало true, по этому для обратной
		// совместимости кода внутри ядра возвращаем true и для всех потомков.

		public override bool IsDateTime
		{
			get
			{
				return true;
			}
		}
		#endregion

		public override object MinValue
		{
			get
			{
				return DateTimeParameter.MinValue;
			}
		}
		public override object MaxValue
		{
			get
			{
				return DateTimeParameter.MaxValue;
			}
		}

		/// <summary>
		/// Offers the other two date-time kinds plus the string types; for a time type the list
		/// becomes Date, DateTime, then whatever AddStringTypes appends. Remove relies on equality
		/// with those static instances, and DateTimeWithOffsetParameterType is not among them, so
		/// it keeps all three.
		/// </summary>
		public override List<ParameterType> GetConversionList()
		{
			var result = new List<ParameterType>
			{
				ParameterType.Date,
				ParameterType.Time,
				ParameterType.DateTime,
			};

			result.Remove(this);
			AddStringTypes(result);

			return result;
		}
		/// <summary>
		/// Exact month-first patterns tried with the invariant culture, with or without seconds and
		/// with one- or two-digit hours, followed by the invariant short date and short time
		/// standard formats.
		/// </summary>
		private static readonly string[] _formatsInvariantCulture = new string[]
		{
			"MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy H:mm:ss",
			"MM/dd/yyyy HH:mm", "MM/dd/yyyy H:mm",
			"d",
			"t",
		};
		/// <summary>
		/// General long, general short, short date and short time standard formats of the current
		/// culture, tried last.
		/// </summary>
		private static readonly string[] _formatsCurrentCulture = new string[]
		{
			"G",
			"g",
			"d",
			"t",
		};

		internal override ParameterFormatter GetParameterFormatter()
		{
			return new DateTimeParameterFormatter();
		}
		internal override object ParseString(string s, IFormatProvider provider, ComparisonOperator @operator)
		{
			// The operator is ignored, and unlike TryParseString this makes one lenient parse that
			// throws FormatException on text it cannot read.
			return System.DateTime.Parse(s, provider);
		}
		internal override bool TryParseString(string s, IFormatProvider provider, out object result)
		{
			DateTime dateTimeResult;

			// Three attempts run in order and the first success wins: the caller's provider,
			// skipped when null, where NoCurrentDateDefault makes a time-only string take the
			// earliest DateTime date instead of today; then the invariant exact patterns; then the
			// current culture's standard formats.
			if (((provider != null) && System.DateTime.TryParse(s, provider, DateTimeStyles.NoCurrentDateDefault, out dateTimeResult)) ||
				System.DateTime.TryParseExact(s, _formatsInvariantCulture, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTimeResult) ||
				System.DateTime.TryParseExact(s, _formatsCurrentCulture, CultureInfo.CurrentCulture, DateTimeStyles.None, out dateTimeResult))
			{
				result = dateTimeResult;
				return true;
			}

			result = null;
			return false;
		}
		internal override bool TryParseDefaultValueString(string s, IFormatProvider provider, out object result)
		{
			// Default values are stored as offsets to match DefaultValue, so a string counts as a
			// default only if DateTimeParameterOffset.TryParse accepts it, and the result is an
			// offset, not a DateTime.
			if (DateTimeParameterOffset.TryParse(s, out var dateTimeParameterOffset))
			{
				result = dateTimeParameterOffset;
				return true;
			}
			result = null;
			return false;
		}
		internal override Parameter CreateParameter(ParameterCollection owner, SelroLia.DOCs.Model.Structure.ParameterInfo info)
		{
			return new DateTimeParameter(owner, info);
		}
		public override Type GetObjectParameterType()
		{
			return typeof(DateTimeParameter);
		}

		public override bool SupportsNullable
		{
			get
			{
				return true;
			}
		}
		public override bool SupportsRange
		{
			get
			{
				return true;
			}
		}
		internal override bool DefaultNullable
		{
			get
			{
				return true;
			}
		}

		protected DateTimeParameterTypeBase(SelroLia.DOCs.Data.ParameterTypeId typeId)
			: base(typeId)
		{}
	}

	internal class DateParameterType : DateTimeParameterTypeBase
	{
		public override string Name
		{
			get
			{
				return Texts.DateParameterTypeText;
			}
		}
		public DateParameterType()
			: base((SelroLia.DOCs.Data.ParameterTypeId)1)
		{
		}

		/// <summary>
		/// Date parameters get equality, ordering, calendar-relative periods, date masks, substring
		/// tests and the task-run interval; the capacity equals the 27 entries.
		/// </summary>
		public override List<ComparisonOperator> GetComparisonOperators()
		{
			return new List<ComparisonOperator>(27)
			{
				ComparisonOperator.Equal,
				ComparisonOperator.NotEqual,
				ComparisonOperator.GreaterThan,
				ComparisonOperator.GreaterThanOrEqual,
				ComparisonOperator.LessThan,
				ComparisonOperator.LessThanOrEqual,

				ComparisonOperator.IsYesterday,
				ComparisonOperator.IsTomorrow,
				ComparisonOperator.IsToday,
				ComparisonOperator.IsDuringPreviousSevenDays,
				ComparisonOperator.IsDuringNextSevenDays,
				ComparisonOperator.IsPreviousWeek,
				ComparisonOperator.IsNextWeek,
				ComparisonOperator.IsCurrentWeek,
				ComparisonOperator.IsPreviousMonth,
				ComparisonOperator.IsNextMonth,
				ComparisonOperator.IsCurrentMonth,
				ComparisonOperator.IsPreviousYear,
				ComparisonOperator.IsNextYear,
				ComparisonOperator.IsCurrentYear,
				ComparisonOperator.IsEarlierThanToday,
				ComparisonOperator.IsLaterThanToday,

				Search.DateTimeOperator.DateMatchMask,
				Search.DateTimeOperator.DateNotMatchMask,
				Search.DateTimeOperator.ContainsSubstring,
				Search.DateTimeOperator.NotContainSubstring,

				ComparisonOperator.IntervalTaskRun,
			};
		}
	}
	internal class TimeParameterType : DateTimeParameterTypeBase
	{
		public override string Name
		{
			get
			{
				return Texts.TimeParameterTypeText;
			}
		}
		public TimeParameterType()
			: base((SelroLia.DOCs.Data.ParameterTypeId)10)
		{}

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			// Time leaves out NotEqual and every day, week, month and year operator, adding the
			// previous and next hour checks and time masks instead; the capacity equals the 11
			// entries.
			return new List<ComparisonOperator>(11)
			{
				ComparisonOperator.Equal,
				ComparisonOperator.GreaterThan,
				ComparisonOperator.GreaterThanOrEqual,
				ComparisonOperator.LessThan,
				ComparisonOperator.LessThanOrEqual,

				ComparisonOperator.IsDuringPreviousHour,
				ComparisonOperator.IsDuringNextHour,

				Search.DateTimeOperator.TimeMatchMask,
				Search.DateTimeOperator.TimeNotMatchMask,
				Search.DateTimeOperator.ContainsSubstring,
				Search.DateTimeOperator.NotContainSubstring,
			};
		}
	}
	internal class DateTimeParameterType : DateTimeParameterTypeBase
	{
		public override string Name
		{
			get
			{
				return Texts.DateTimeParameterTypeText;
			}
		}
		public DateTimeParameterType()
			: base((SelroLia.DOCs.Data.ParameterTypeId)15)
		{}

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			// Combines all date operators with the hour checks and swaps in date-time masks,
			// giving 29 entries to match the capacity.
			return new List<ComparisonOperator>(29)
			{
				ComparisonOperator.Equal,
				ComparisonOperator.NotEqual,
				ComparisonOperator.GreaterThan,
				ComparisonOperator.GreaterThanOrEqual,
				ComparisonOperator.LessThan,
				ComparisonOperator.LessThanOrEqual,

				ComparisonOperator.IsYesterday,
				ComparisonOperator.IsTomorrow,
				ComparisonOperator.IsToday,
				ComparisonOperator.IsDuringPreviousSevenDays,
				ComparisonOperator.IsDuringNextSevenDays,
				ComparisonOperator.IsPreviousWeek,
				ComparisonOperator.IsNextWeek,
				ComparisonOperator.IsCurrentWeek,
				ComparisonOperator.IsPreviousMonth,
				ComparisonOperator.IsNextMonth,
				ComparisonOperator.IsCurrentMonth,
				ComparisonOperator.IsPreviousYear,
				ComparisonOperator.IsNextYear,
				ComparisonOperator.IsCurrentYear,
				ComparisonOperator.IsEarlierThanToday,
				ComparisonOperator.IsLaterThanToday,

				ComparisonOperator.IsDuringPreviousHour,
				ComparisonOperator.IsDuringNextHour,

				Search.DateTimeOperator.DateTimeMatchMask,
				Search.DateTimeOperator.DateTimeNotMatchMask,
				Search.DateTimeOperator.ContainsSubstring,
				Search.DateTimeOperator.NotContainSubstring,

				ComparisonOperator.IntervalTaskRun,
			};
		}
	}
	internal class DateTimeWithOffsetParameterType : DateTimeParameterTypeBase
	{
		public override string Name
		{
			get
			{
				// На сервере используется эта строка
				return "DateTimeWithOffsetParameterType";
			}
		}
		/// <summary>
		/// Reported as unsupported, and given no comparison operators below.
		/// </summary>
		public override bool IsSupported
		{
			get
			{
				return false;
			}
		}
		public DateTimeWithOffsetParameterType()
			: base((SelroLia.DOCs.Data.ParameterTypeId)41)
		{
		}

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			// An empty list rather than null, so callers can enumerate it without a null check.
			return new List<ComparisonOperator>();
		}
	}
}
