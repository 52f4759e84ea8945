/*
 * Fills calendar appointments from configured parameters: each value (start, end, all-day, header,
 * comment) can come from a plain parameter that reads or writes the appointment directly, or from
 * a calculation evaluated by an injected calculator. FillParameters drives the read side in a
 * fixed order and releases the appointment at the end. Start and end can each be derived from the
 * other through Duration when not set directly, and the setter methods write back only through
 * plain parameters. CreateDescription extends the base description with serialized calculation
 * settings.
 */
using System;
using System.Threading;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Scheduler.Entities;
using SelroLia.DOCs.Model.Scheduler.Logic;

namespace SelroLia.DOCs.Model.Scheduler
{
	public abstract class CalendarCategorySettingsWithParameters : CalendarCategorySettingBase
	{
		/// <summary>
		/// Readonly, so CopyFrom cannot transfer it; a clone keeps whatever calculator its own
		/// constructor received. Left null by the parameterless constructor, in which case
		/// GetParameterValue throws as soon as any calculated parameter is configured.
		/// </summary>
		private readonly ICalculateParameterValue _parameterValueCalculator;

		#region Свойства

		public ICalendarCategorySettingParameter<string> HeaderParameter { get; set; }

		public ICalendarCategorySettingParameter<string> CommentParameter { get; set; }

		public ICalendarCategorySettingParameter<DateTime> StartTimeParameter { get; set; }

		public ICalendarCategorySettingParameter<DateTime> EndTimeParameter { get; set; }

		public ICalendarCategorySettingParameter<bool> AllDayParameter { get; set; }

		public Xml.CalculationInfo HeaderCalculatedParameter { get; set; }

		public Xml.CalculationInfo DescriptionCalculatedParameter { get; set; }

		public Xml.CalculationInfo StartTimeCalculatedParameter { get; set; }

		public Xml.CalculationInfo EndTimeCalculatedParameter { get; set; }

		public Xml.CalculationInfo AllDayCalculatedParameter { get; set; }

		#endregion

		#region Конструкторы

		protected CalendarCategorySettingsWithParameters()
		{
		}

		protected CalendarCategorySettingsWithParameters(ICalculateParameterValue parameterValueCalculator = null)
		{
			_parameterValueCalculator = parameterValueCalculator;
		}

		protected CalendarCategorySettingsWithParameters(
			ICalculateParameterValue parameterValueCalculator,
			CalendarCategory category) : base(category)
		{
			_parameterValueCalculator = parameterValueCalculator;
		}
		
		#endregion

		#region Методы
		
		/// <summary>
		/// Assigns the plain and calculated parameter properties from the source; when the source
		/// is not a parameterized setting, only the base fields are copied.
		/// </summary>
		protected override void CopyFrom(CalendarCategorySettingBase other)
		{
			base.CopyFrom(other);
			if (!(other is CalendarCategorySettingsWithParameters otherWithParameters))
				return;

			HeaderParameter = otherWithParameters.HeaderParameter;
			HeaderCalculatedParameter = otherWithParameters.HeaderCalculatedParameter;
			CommentParameter = otherWithParameters.CommentParameter;
			DescriptionCalculatedParameter = otherWithParameters.DescriptionCalculatedParameter;
			StartTimeParameter = otherWithParameters.StartTimeParameter;
			StartTimeCalculatedParameter = otherWithParameters.StartTimeCalculatedParameter;
			EndTimeParameter = otherWithParameters.EndTimeParameter;
			EndTimeCalculatedParameter = otherWithParameters.EndTimeCalculatedParameter;
			AllDayParameter = otherWithParameters.AllDayParameter;
			AllDayCalculatedParameter = otherWithParameters.AllDayCalculatedParameter;
		}

		/// <summary>
		/// Start is set before End because the end is clamped to it; for example a 10:00 start with
		/// a 09:00 end gives a 10:00 end, and an uncalculated end (MinValue) also becomes the
		/// start. Cancellation is checked between the steps, so a cancelled call leaves the
		/// appointment partly filled and not released.
		/// </summary>
		public void FillParameters(ICalendarAppointment calendarAppointment, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			calendarAppointment.Start = GetStartTimeParameterValue(calendarAppointment);
			cancellationToken.ThrowIfCancellationRequested();

			calendarAppointment.End = GetEndTimeParameterValue(calendarAppointment);
			if (calendarAppointment.End < calendarAppointment.Start)
				calendarAppointment.End = calendarAppointment.Start;

			calendarAppointment.LabelId = AppointmentLabel;
			// AppointmentLabel is assigned directly, while the all-day value combines the fixed
			// AllDay setting with the parameters.
			calendarAppointment.AllDay = GetAllDayParameterValueWithSetting(calendarAppointment);
			cancellationToken.ThrowIfCancellationRequested();

			calendarAppointment.Header = GetHeaderParameterValue(calendarAppointment);
			cancellationToken.ThrowIfCancellationRequested();

			calendarAppointment.Comment = GetCommentParameterValue(calendarAppointment);

			calendarAppointment.Release();
		}

		protected object GetParameterValue(Xml.CalculationInfo parameter, ICalendarAppointment appointment) => _parameterValueCalculator.Calculate(parameter, appointment);

		/// <summary>
		/// The calculated parameter wins over the plain one even if both are set; a calculated
		/// result that is not IConvertible, such as null, yields false.
		/// </summary>
		public virtual bool GetAllDayParameterValue(ICalendarAppointment calendarAppointment)
		{
			bool isWholeDayPlaned = false;

			if (AllDayCalculatedParameter != null)
			{
				var allDayCalculatedParameterValue = GetParameterValue(AllDayCalculatedParameter, calendarAppointment);
				if (allDayCalculatedParameterValue is IConvertible)
					isWholeDayPlaned = Convert.ToBoolean(allDayCalculatedParameterValue);
			}
			else if (AllDayParameter != null)
			{
					isWholeDayPlaned = AllDayParameter.GetValue(calendarAppointment);
			}

			return isWholeDayPlaned;
		}

		/// <summary>
		/// A forced AllDay of true always wins, but false behaves like null: both defer to the
		/// parameters, so a parameter returning true still makes the appointment all-day.
		/// </summary>
		public bool GetAllDayParameterValueWithSetting(ICalendarAppointment calendarAppointmentWithParameters) =>
			AllDay.HasValue
				? AllDay.Value || GetAllDayParameterValue(calendarAppointmentWithParameters)
				: GetAllDayParameterValue(calendarAppointmentWithParameters);

		/// <summary>
		/// Order: the plain start parameter, then the calculated start; only when neither is
		/// configured is the start derived from an end value and Duration. A calculated start that
		/// yields nothing stays MinValue with no fallback to the end.
		/// </summary>
		public virtual DateTime GetStartTimeParameterValue(ICalendarAppointment calendarAppointment)
		{
			DateTime startDate = NotCalculatedDate;

			if (StartTimeParameter != null)
			{
				startDate = StartTimeParameter.GetValue(calendarAppointment);
			}

			// MinValue and default(DateTime) are the same value, so an unset start from the plain
			// parameter also falls through to the alternatives.
			if (startDate == default)
			{
				if (StartTimeCalculatedParameter != null)
				{
					var startTimeParameterValue = GetParameterValue(StartTimeCalculatedParameter, calendarAppointment);
					if (startTimeParameterValue is IConvertible)
						startDate = Convert.ToDateTime(startTimeParameterValue);
				}
				else
				{
					if (EndTimeParameter != null && Duration != null)
					{
						var endDate = EndTimeParameter.GetValue(calendarAppointment);
						// The plain end parameter is used here even if it returned MinValue; the
						// true flag marks derivation from the end, mirroring false in
						// GetEndTimeParameterValue.
						startDate = Duration.Value.ModifyDateTime(endDate, true);
					}
					else if (EndTimeCalculatedParameter != null && Duration != null)
					{
						var endDateParameterValue = GetParameterValue(EndTimeCalculatedParameter, calendarAppointment);
						// A non-convertible calculated end ends the search with MinValue instead
						// of trying another source.
						if (!(endDateParameterValue is IConvertible))
							return NotCalculatedDate;

						var endDate = Convert.ToDateTime(endDateParameterValue);
						startDate = Duration.Value.ModifyDateTime(endDate, true);
					}
				}
			}

			return startDate;
		}

		/// <summary>
		/// Mirrors GetStartTimeParameterValue with start and end swapped: plain end, then
		/// calculated end, then the start shifted by Duration with the flag false.
		/// </summary>
		public virtual DateTime GetEndTimeParameterValue(ICalendarAppointment calendarAppointment)
		{
			DateTime endDate = NotCalculatedDate;

			if (EndTimeParameter != null)
			{
				endDate = EndTimeParameter.GetValue(calendarAppointment);
			}

			if (endDate == default)
			{
				if (EndTimeCalculatedParameter != null)
				{
					var endTimeParameterValue = GetParameterValue(EndTimeCalculatedParameter, calendarAppointment);
					if (endTimeParameterValue is IConvertible)
						endDate = Convert.ToDateTime(endTimeParameterValue);
				}
				else
				{
					if (StartTimeParameter != null && Duration != null)
					{
						var startDate = StartTimeParameter.GetValue(calendarAppointment);
						endDate = Duration.Value.ModifyDateTime(startDate, false);
					}
					else if (StartTimeCalculatedParameter != null && Duration != null)
					{
						var startDateParameterValue = GetParameterValue(StartTimeCalculatedParameter, calendarAppointment);
						if (!(startDateParameterValue is IConvertible))
							return NotCalculatedDate;

						var startDate = Convert.ToDateTime(startDateParameterValue);
						endDate = Duration.Value.ModifyDateTime(startDate, false);
					}
				}
			}

			return endDate;
		}

		/// <summary>
		/// The calculated parameter wins; its result is cast to string, so a non-string value
		/// throws InvalidCastException and null passes through as null. With nothing configured the
		/// result is an empty string.
		/// </summary>
		public virtual string GetCommentParameterValue(ICalendarAppointment calendarAppointment)
		{
			string description = string.Empty;

			if (DescriptionCalculatedParameter != null)
			{
				description = (string) GetParameterValue(DescriptionCalculatedParameter, calendarAppointment);
			}
			else if (CommentParameter != null)
			{
				description = CommentParameter.GetValue(calendarAppointment);
			}

			return description;
		}

		/// <summary>
		/// Same precedence and cast rules as GetCommentParameterValue.
		/// </summary>
		public virtual string GetHeaderParameterValue(ICalendarAppointment calendarAppointment)
		{
			string header = string.Empty;

			if (HeaderCalculatedParameter != null)
			{
				header = (string) GetParameterValue(HeaderCalculatedParameter, calendarAppointment);
			}
			else if (HeaderParameter != null)
			{
				header = HeaderParameter.GetValue(calendarAppointment);
			}

			return header;
		}

		/// <summary>
		/// The setters write only through plain parameters; a value backed only by a calculation is
		/// not written back, and nothing happens when the parameter is null.
		/// </summary>
		public virtual void SetAllDayParameterValue(ICalendarAppointment calendarAppointment, bool value)
		{
			AllDayParameter?.SetValue(calendarAppointment, value);
		}

		public virtual void SetStartTimeParameterValue(ICalendarAppointment calendarAppointment, DateTime value)
		{
			StartTimeParameter?.SetValue(calendarAppointment, value);
		}

		public virtual void SetEndTimeParameterValue(ICalendarAppointment calendarAppointment, DateTime value)
		{
			EndTimeParameter?.SetValue(calendarAppointment, value);
		}

		/// <summary>
		/// Only the calculated parameters are serialized here; plain parameters are not part of
		/// this description. Serialization uses Connection, which is null when the setting has no
		/// Category.
		/// </summary>
		public override Xml.CalendarSettingDescription CreateDescription()
		{
			var description = base.CreateDescription();

			if (StartTimeCalculatedParameter != null)
			{
				description.StartTimeSettings = XmlSerializerManager.Serialize<Xml.CalculationInfo>(
					StartTimeCalculatedParameter, Connection, true, true);
			}

			if (EndTimeCalculatedParameter != null)
			{
				description.EndTimeSettings = XmlSerializerManager.Serialize<Xml.CalculationInfo>(
					EndTimeCalculatedParameter, Connection, true, true);
			}
			if (HeaderCalculatedParameter != null)
			{
				description.HeaderSettings = XmlSerializerManager.Serialize<Xml.CalculationInfo>(
					HeaderCalculatedParameter, Connection, true, true);
			}
			if (DescriptionCalculatedParameter != null)
			{
				description.CommentSettings = XmlSerializerManager.Serialize<Xml.CalculationInfo>(
					DescriptionCalculatedParameter, Connection, true, true);
			}
			if (AllDayCalculatedParameter != null)
			{
				description.AllDaySettings = XmlSerializerManager.Serialize<Xml.CalculationInfo>(
					AllDayCalculatedParameter, Connection, true, true);
			}

			return description;
		}

		/// <summary>
		/// By default the fast variants just call the normal getters; overrides can supply a
		/// cheaper path.
		/// </summary>
		protected virtual string GetHeaderParameterValueFast(ICalendarAppointment calendarAppointment) => GetHeaderParameterValue(calendarAppointment);

		protected virtual string GetCommentParameterValueFast(ICalendarAppointment calendarAppointment) => GetCommentParameterValue(calendarAppointment);

		#endregion

		protected ICalculateParameterValue ParameterValueCalculator => _parameterValueCalculator;
	}
}
