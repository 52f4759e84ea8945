/*
 * Defines the shared state of a calendar setting (display options, an optional all-day flag, an
 * optional duration and add/delete flags), and leaves naming, appointment loading, instance
 * creation and refresh to subclasses. Cloning is a template: CreateInstance makes an empty object
 * of the concrete type and CopyFrom fills it, with subclasses extending CopyFrom for their own
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Scheduler.Entities;

namespace SelroLia.DOCs.Model.Scheduler
{
	public abstract class CalendarCategorySettingBase : ICloneable
	{
		/// <summary>
		/// Equals DateTime.MinValue, which is also default(DateTime), so subclasses test for it
		/// with comparisons to default.
		/// </summary>
		protected static readonly DateTime NotCalculatedDate = DateTime.MinValue;

		#region Свойства

		public Guid Id { get; set; }

		/// <summary>
		/// Null when the setting has no Category.
		/// </summary>
		public ServerConnection Connection => Category?.Manager.Connection;

		public bool IsSystem { get; set; }

		public CalendarCategory Category { get; internal set; }

		public bool Editable { get; set; }

		public int AppointmentColor { get; set; }

		public int AppointmentLabel { get; set; }

		public int AppointmentStatus { get; set; }

		/// <summary>
		/// Null means no forced value; the description encodes it as 0, false as 1 and true as 2.
		/// </summary>
		public bool? AllDay { get; set; }

		public DateTimeParameterOffset? Duration { get; set; }

		public bool IsDeleted { get; set; }

		public bool IsAdded { get; set; }

		public IEnumerable<ICalendarAppointment> GetAppointments(DateTime? start, DateTime? end, CancellationToken cancellationToken) => GetAppointmentsCore(start, end, cancellationToken);

		public override string ToString() => GetName();

		#endregion

		#region Конструкторы

		protected CalendarCategorySettingBase()
		{
		}

		protected CalendarCategorySettingBase(CalendarCategory category)
		{
			Category = category ?? throw new ArgumentNullException(nameof(category));
		}

		#endregion

		#region Методы

		public abstract string GetName();

		protected abstract IEnumerable<ICalendarAppointment> GetAppointmentsCore(DateTime? start, DateTime? end, CancellationToken cancellationToken);

		protected abstract CalendarCategorySettingBase CreateInstance();

		/// <summary>
		/// Same as Clone() but also attaches the copy to the given category, which Clone() itself
		/// does not do.
		/// </summary>
		public CalendarCategorySettingBase Clone(CalendarCategory calendarCategory)
		{
			var calendarCategorySetting = (CalendarCategorySettingBase) Clone();
			calendarCategorySetting.Category = calendarCategory;
			return calendarCategorySetting;
		}

		public object Clone()
		{
			// If CreateInstance returns null, Clone returns null instead of throwing.
			var calendarCategorySetting = CreateInstance();
			calendarCategorySetting?.CopyFrom(this);
			return calendarCategorySetting;
		}

		/// <summary>
		/// Category is not copied here; overrides must call this base first and then copy their own
		/// fields.
		/// </summary>
		protected virtual void CopyFrom(CalendarCategorySettingBase other)
		{
			Id = other.Id;
			AppointmentColor = other.AppointmentColor;
			Editable = other.Editable;
			Duration = other.Duration;
			AllDay = other.AllDay;
			AppointmentStatus = other.AppointmentStatus;
			AppointmentLabel = other.AppointmentLabel;
			IsSystem = other.IsSystem;
			IsAdded = other.IsAdded;
			IsDeleted = other.IsDeleted;
		}

		public virtual void ResetCache() { }

		public abstract void Refresh();

		public virtual Xml.CalendarSettingDescription CreateDescription()
		{
			var calendarSettingDescription = new Xml.CalendarSettingDescription
			{
				Id = Id,
				Color = AppointmentColor,
				Editable = Editable,
				Duration = Duration?.ToString() ?? string.Empty,
				Name = GetName(),
				AllDay = AllDay == null
					? 0
					: AllDay.Value
						? 2
						: 1,
				Status = AppointmentStatus
			};
			return calendarSettingDescription;
		}

		#endregion
	}
}
