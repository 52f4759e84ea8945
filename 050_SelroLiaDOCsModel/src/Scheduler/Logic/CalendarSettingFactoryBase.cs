/*
 * Base of the setting factories: Create asks the subclass for an empty entity and copies the
 * fields that every setting kind shares.
 */
using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Scheduler.Entities;
using SelroLia.DOCs.Model.Scheduler.Xml;


namespace SelroLia.DOCs.Model.Scheduler.Logic
{
	internal abstract class CalendarSettingFactoryBase
	{
		protected abstract CalendarCategorySettingBase CreateEntity();

		public virtual CalendarCategorySettingBase Create(CalendarSettingDescription description, ServerConnection connection)
		{
			var entity = CreateEntity();
			entity.AppointmentColor = description.Color;
			entity.Editable = description.Editable;
			// Stored codes map as follows: 0 gives null (not set), 2 gives true, and any other
			// value, such as 1, gives false.
			entity.AllDay = description.AllDay == 0
				? default(Boolean?)
				: description.AllDay == 2;

			entity.AppointmentStatus = description.Status;
			entity.Duration = DateTimeParameterOffset.Parse(description.Duration);
			entity.Id = description.Id;

			return entity;
		}
	}
}
