/*
 * Rebuilds a CalendarCategory from its stored description and creates each of its settings through
 * CalendarSettingsFactory. If creating a setting throws, it is recorded on the category as a
 * broken setting with the exception message and the remaining settings are still processed.
 */
using System;
using SelroLia.DOCs.Model.Scheduler.BrokenSettings;
using SelroLia.DOCs.Model.Scheduler.Xml;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
	public class CalendarCategoryFactory
	{
		public static CalendarCategory Create(CalendarCategoryDescription calendarCategoryDescription,
			CalendarCategoryManager manager, ICalculateParameterValue parameterValueCalculator)
		{
			var res = new CalendarCategory( manager ) {Id = calendarCategoryDescription.Id, Text = calendarCategoryDescription.Text};

			// A description with no Settings list yields an empty category.
			if (calendarCategoryDescription.Settings == null)
			{
				return res;
			}

			foreach (var settingDescription in calendarCategoryDescription.Settings)
			{
				CalendarCategorySettingBase setting = null;
				try
				{
					setting = CalendarSettingsFactory.Create(settingDescription, manager.Connection, parameterValueCalculator);
				}
				catch (Exception exception)
				{
					res.AddBrokenSetting(new BrokenSetting(settingDescription, exception.Message));
				}

				if (setting == null)
				{
					continue;
				}

				// Keeps the id the setting was created with, so it survives even if res.Add
				// changes it.
				var id = setting.Id;

				setting.Category = res;
				res.Add(setting);
				setting.Id = id;

				if (setting is CalendarCategorySettingsWithParameters settingWithParameters)
				{
					// Refresh runs only after Category is assigned and the setting is added to it.
					settingWithParameters.Refresh();
				}
			}

			return res;
		}
	}
}
