/*
 * Date, time and date-time parameter that keeps values between MinValue and MaxValue and maps them
 * to and from the server form. Assignments through SetValue are range-checked and throw
 * DateTimeOutOfRangeException, while values arriving from the server are clamped instead. Both
 * paths normalise by parameter type and drop milliseconds. The base class's EmptyValue stands for
 * an empty date, is sent to the server as MinValue, and reads as null except for time parameters.
 */
namespace SelroLia.DOCs.Model.Parameters
{
	using System;

	using SelroLia.DOCs.Resources.Strings;

	using Data;

	using Exceptions;

	using Structure;
	using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

	public class DateTimeParameter : StructParameter<DateTime>
	{
		public static readonly DateTime MinValue = new DateTime(1753, 1, 1, 0, 0, 0, 0);
		public static readonly DateTime MaxValue = new DateTime(9999, 12, 31, 23, 59, 59, 997);

		public DateTimeParameter(ParameterCollection owner, ParameterInfo info)
			: base(owner, info)
		{
			// A non-null parameter starts at MinValue rather than the base default.
			if (!IsNull)
				_value = MinValue;
		} // DateTimeParameter

		internal override bool ForceSaveValue
		{
			get
			{
				// Only parameters of a reference object can force a save, and only while that
				// object is new.
				var parameters = Owner as ReferenceObjectParameters;

				if (parameters == null)
					return false;

				if (parameters.Object.IsNew)
				{
					// A new object is saved with this value when the default is a non-empty
					// offset, or when the parameter is not nullable and holds any value past the
					// zero tick.
					if (ParameterInfo.DefaultValue is DateTimeParameterOffset offset && !offset.IsEmpty
						|| !ParameterInfo.Nullable && Value.Ticks > 0)
					{
						return true;
					}
				} // if

				return false;
			} // get
		} // ForceSaveValue

		public override DateTime GetDateTime() => _value;

		public override TypeCode GetTypeCode() => TypeCode.DateTime;

		protected override object GetValue()
		{
			var value = base.GetValue();

			// An empty value reads as null, but time parameters return it unchanged.
			if (EmptyValue.Equals(value) && ParameterInfo.Type != ParameterType.Time)
				return null;

			return value;
		} // GetValue

		protected override void SetValue(object value)
		{
			if (value != null)
			{
				if (!(value is DateTime))
					value = ConvertNewValue(value);

				var dateTimeValue = (DateTime)value;

				switch (ParameterInfo.Type.TypeId)
				{
					case ParameterTypeId.Date:
						// Above EmptyValue only the date part is range-checked; at or below it, a
						// date equal to MinValue becomes EmptyValue and any other is cut to its
						// date.
						if (dateTimeValue > EmptyValue)
						{
							ValidateDateTime(dateTimeValue.Date);
						}
						else
						{
							if (dateTimeValue.Date == MinValue)
								dateTimeValue = EmptyValue;
							else
								dateTimeValue = dateTimeValue.Date;
						}

						break;

					case ParameterTypeId.Time:
						// The time of day is moved onto EmptyValue's date, so the incoming date
						// part is discarded for time parameters.
						dateTimeValue = GetTime(dateTimeValue);
						break;

					case ParameterTypeId.DateTime:
						if (dateTimeValue > EmptyValue)
						{
							ValidateDateTime(dateTimeValue);
						}
						else if (dateTimeValue == MinValue.Date)
						{
							dateTimeValue = EmptyValue;
						}
						break;
				}

				// Milliseconds are dropped for every type: 10:15:30.750 becomes 10:15:30.000.
				value = dateTimeValue.AddMilliseconds(-dateTimeValue.Millisecond);
			}

			base.SetValue(value);
		} // SetValue

		internal static void ValidateDateTime(DateTime value)
		{
			if (value < MinValue || value > MaxValue)
			{
				throw new DateTimeOutOfRangeException(
					string.Format(Messages.BadDateTimeError, MinValue, MaxValue),
					nameof(value)
				);
			}
		} // ValidateDateTime

		protected override object GetServerValue()
		{
			if (!IsNull)
			{
				// EmptyValue is sent as MinValue; a null value falls through to the base server
				// value.
				if (_value == EmptyValue)
					return MinValue;

				switch (ParameterInfo.Type.TypeId)
				{
					case ParameterTypeId.Date:
						return _value.Date;

					case ParameterTypeId.Time:
						// A time is sent on MinValue's date, 1 January 1753, keeping only the time
						// of day.
						return new DateTime(MinValue.Year, MinValue.Month, MinValue.Day, _value.Hour, _value.Minute, _value.Second, _value.Millisecond);
				}
			}

			return base.GetServerValue();
		} // GetServerValue

		private DateTime GetTime(DateTime dateTimeValue)
		{
			return new DateTime(EmptyValue.Year, EmptyValue.Month, EmptyValue.Day, dateTimeValue.Hour, dateTimeValue.Minute, dateTimeValue.Second, dateTimeValue.Millisecond);
		} // GetTime

		protected override void SetServerValue(object value)
		{
			if (value != null)
			{
				if (!(value is DateTime))
					value = ConvertNewValue(value);

				var dateTimeValue = (DateTime)value;

				switch (ParameterInfo.Type.TypeId)
				{
					case ParameterTypeId.Date:
						
						// Server values are clamped, not rejected: anything at or below MinValue
						// becomes EmptyValue.
						if (dateTimeValue <= MinValue)
							dateTimeValue = EmptyValue;
						else
							dateTimeValue = dateTimeValue.Date;

						break;

					case ParameterTypeId.Time:
						dateTimeValue = GetTime(dateTimeValue);
						break;

					case ParameterTypeId.DateTime:
						if (dateTimeValue <= MinValue)
							dateTimeValue = EmptyValue;
						else if (dateTimeValue > MaxValue)
							dateTimeValue = MaxValue;
						
						break;
				}
				value = dateTimeValue.AddMilliseconds(-dateTimeValue.Millisecond);
			}

			base.SetServerValue(value);
		} // SetServerValue

		/// <summary>
		/// Typed overload with the same normalisation as the object overload, without conversion or
		/// a null check.
		/// </summary>
		protected override void SetServerValue(DateTime value)
		{
			switch (ParameterInfo.Type.TypeId)
			{
				case ParameterTypeId.Date:
					if (value <= MinValue)
						value = EmptyValue;
					else
						value = value.Date;

					break;

				case ParameterTypeId.Time:
					value = GetTime(value);
					break;

				case ParameterTypeId.DateTime:
					if (value <= MinValue)
						value = EmptyValue;
					else if (value > MaxValue)
						value = MaxValue;

					break;
			}

			value = value.AddMilliseconds(-value.Millisecond);

			base.SetServerValue(value);
		} // SetServerValue

		public override bool IsEmpty
		{
			get
			{
				switch (ParameterInfo.Type.TypeId)
				{
					// A time parameter uses the base emptiness test; every other type is empty
					// exactly when it holds EmptyValue.
					case ParameterTypeId.Time:
						return base.IsEmpty;
				}

				return _value == EmptyValue;
			}
		} // IsEmpty
	}
}
