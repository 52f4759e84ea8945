/*
 * Creates calendar category settings in two ways. The instance methods build a blank setting of a
 * given kind for a category, and all of them share one value calculator. The static Create picks a
 * factory by the description's type name and builds a filled setting from stored data.
 */
using System;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
	using Scheduler.Xml;

	public class CalendarSettingsFactory
	{
		public static Guid SharedAppointmentCategory = new Guid("{E01A1D99-6DDC-4e5d-B325-42135BD74838}");

		public static Guid SharedAppointmentSetting = new Guid("{68817F16-A5B1-4fdb-BD7A-31843E0EEBD7}");

		public static Guid PrivateAppointmentCategory = new Guid("{102578C2-3CCF-4f4b-B54E-4F6A344B7811}");

		public static Guid PrivateAppointmentSetting = new Guid("{A3C12637-6B74-4fa5-91F1-43088E33AEC3}");

		private readonly ICalculateParameterValue _parameterValueCalculator;

		public CalendarSettingsFactory(ICalculateParameterValue parameterValueCalculator)
		{
			_parameterValueCalculator = parameterValueCalculator;
		}

		/// <summary>
		/// Virtual, so a derived factory can supply its own mail or reference setting.
		/// GenerateSettingByType goes through these two methods but builds reminder settings
		/// directly.
		/// </summary>
		public virtual CalendarMailFolderSetting GenerateMailFolderSetting(CalendarCategory category)
		{
			return new CalendarMailFolderSetting(_parameterValueCalculator, category);
		}

		public virtual CalendarReferenceSetting GenerateReferenceSetting(CalendarCategory category)
		{
			return new CalendarReferenceSetting(_parameterValueCalculator, category);
		}

		internal CalendarCategorySettingBase GenerateSettingByType(SettingType type, CalendarCategory category)
		{
			switch (type)
			{
				case SettingType.Reference:
					return GenerateReferenceSetting(category);
				case SettingType.Mail:
					return GenerateMailFolderSetting(category);
				case SettingType.Reminder:
					return new CalendarReminderSetting(_parameterValueCalculator, category);
				default:
					// Any other SettingType value throws, with the type's name as the message.
					throw new NotImplementedException(type.ToString());
			}
		}

		public static CalendarCategorySettingBase Create(CalendarSettingDescription description, ServerConnection connection, ICalculateParameterValue parameterValueCalculator)
		{
			CalendarSettingFactoryBase factory = null;
			// Type names must match exactly. An unknown name makes Create return null rather than
			// throw.
			switch (description.Type)
			{
				case "CalendarReminderSetting":
					factory = new CalendarReminderSettingFactory(parameterValueCalculator);
					break;

				case "CalendarReferenceSetting":
					factory = new CalendarReferenceSettingFactory(parameterValueCalculator);
					break;

				case "CalendarMailFolderSetting":
					factory = new CalendarMailFolderSettingFactory(parameterValueCalculator);
					break;
			}

			if (factory == null)
			{
				return null;
			}

			return factory.Create(description, connection);
		}
	}
}
