/*
 * Builds a CalendarMailFolderSetting from a stored description. The base factory creates the
 * setting, then this factory copies the mail account, folder, task-folder flag and filter onto it.
 * Each parameter field with a non-empty name is mapped to a mail field through the connection.
 * Header and comment parameters are typed as string, start and end as DateTime, and all-day as
 * Boolean. A parameter whose name is empty keeps whatever the entity already had.
 */
using SelroLia.DOCs.Model.Scheduler.Logic.CalendarCategoryParameters;
using SelroLia.DOCs.Model.Scheduler.Xml;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
	internal class CalendarMailFolderSettingFactory : CalendarSettingFactoryWithParametersBase
	{
		/// <summary>
		/// Kept separately so CreateEntity can pass it to the new setting.
		/// </summary>
		private readonly ICalculateParameterValue _parameterValueCalculator;

		public CalendarMailFolderSettingFactory(ICalculateParameterValue parameterValueCalculator) : base(
			parameterValueCalculator)
		{
			_parameterValueCalculator = parameterValueCalculator;
		}

		public override CalendarCategorySettingBase Create(CalendarSettingDescription description,
			ServerConnection connection)
		{
			// The cast throws InvalidCastException if base.Create returns a setting of another
			// type.
			var setting = (CalendarMailFolderSetting) base.Create(description, connection);

			// Mail-folder settings are always non-editable, whatever description.Editable says.
			setting.Editable    = false;
			setting.AccountGuid = description.AccountGuid;
			setting.FolderGuid  = description.MailFolderGuid;
			setting.IsTaskFolder = description.IsTaskFolder;
			setting.Filter = Filter.Deserialize(description.Filter, connection);
			// Each name is a mail field name that the connection resolves into a parameter.
			if (!string.IsNullOrEmpty(description.HeaderParameter))
			{
				setting.HeaderParameter =
					new CalendarCategorySettingMailParameter<string>(
						connection.Mail.GetMailField(description.HeaderParameter));
			}

			if (!string.IsNullOrEmpty(description.CommentParameter))
			{
				setting.CommentParameter =
					new CalendarCategorySettingMailParameter<string>(
						connection.Mail.GetMailField(description.CommentParameter));
			}

			if (!string.IsNullOrEmpty(description.StartTimeParameter))
			{
				setting.StartTimeParameter =
					new CalendarCategorySettingMailParameter<System.DateTime>(
						connection.Mail.GetMailField(description.StartTimeParameter));
			}

			if (!string.IsNullOrEmpty(description.EndTimeParameter))
			{
				setting.EndTimeParameter =
					new CalendarCategorySettingMailParameter<System.DateTime>(
						connection.Mail.GetMailField(description.EndTimeParameter));
			}

			if (!string.IsNullOrEmpty(description.AllDayParameter))
			{
				setting.AllDayParameter =
					new CalendarCategorySettingMailParameter<System.Boolean>(
						connection.Mail.GetMailField(description.AllDayParameter));
			}

			return setting;
		}

		protected override CalendarCategorySettingBase CreateEntity()
		{
			return new CalendarMailFolderSetting( _parameterValueCalculator );
		}
	}
}
