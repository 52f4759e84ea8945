/*
 * Represents a working interval held as start and end date-time parameters, and derives spans from
 * them. Start, end and duration are cached on first read. The cache is cleared when the object
 * reloads or when either parameter changes. Any new start or end value is truncated to whole
 * minutes before the cache is cleared.
 */
using System;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.WorkTime
{
	public class WorkingInterval : SpecialReferenceObject<WorkingIntervalReference>, IWorkingInterval
	{
		private TimeSpan? _duration;
		private DateTime? _startTime;
		private DateTime? _endTime;

		public class FieldKeys
		{
			public static readonly Guid Name = new("34f2243e-29ec-478e-8597-4965c01de096");
			public static readonly Guid Start = new("68c76c4f-1564-4616-8b6c-3ed5bf624e72");
			public static readonly Guid End = new("b3ffb676-059a-4f0b-b30d-259c14c8d9bd");
			public static readonly Guid ChangeNumber = new("9620a8be-443a-4968-91a8-5f982ea7c588");
		}

		/// <summary>
		/// Compares times of day only, so 09:00–18:00 gives 9 hours whatever the dates are.
		/// </summary>
		public TimeSpan Duration => (TimeSpan?)(_duration ?? (_duration = EndTime.TimeOfDay - StartTime.TimeOfDay)) ?? default;
		public DateTime StartTime => (DateTime)(_startTime ?? (_startTime = (DateTime?)Start)!);
		public DateTime EndTime => (DateTime)(_endTime ?? (_endTime = (DateTime?)End)!);
		public TimeSpan StartSpan => StartTime.TimeOfDay;
		/// <summary>
		/// Measured from midnight of the start day, so an end of 02:00 on the next day gives 26
		/// hours.
		/// </summary>
		public TimeSpan EndSpan => (TimeSpan)(EndTime - StartTime.Date);

		protected override void OnReloadObject(bool throwOnError, bool lockObject)
		{
			_duration = null;
			_startTime = null;
			_endTime = null;

			base.OnReloadObject(throwOnError, lockObject);
		}

		protected override void OnParameterChanged(Parameter? p, object? oldValue)
		{
			if (p?.ParameterInfo.Guid is { } parameterKey && (parameterKey == FieldKeys.Start || parameterKey == FieldKeys.End))
			{
				var dateTime = p.GetDateTime();

				// Seconds and milliseconds are dropped: 09:15:42 becomes 09:15:00.
				p.Value = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);

				_duration = null;
				_startTime = null;
				_endTime = null;
			}

			base.OnParameterChanged(p, oldValue);
		}

		internal WorkingInterval(WorkingIntervalReference reference)
			: base(reference)
		{
		}

		public WorkingIntervalType Class => (WorkingIntervalType)base.Class;
		public StringParameter Name => (StringParameter)this[FieldKeys.Name];
		public DateTimeParameter Start => (DateTimeParameter)this[FieldKeys.Start];
		public DateTimeParameter End => (DateTimeParameter)this[FieldKeys.End];
		public Int32Parameter ChangeNumber => (Int32Parameter)this[FieldKeys.ChangeNumber];
	}
}
