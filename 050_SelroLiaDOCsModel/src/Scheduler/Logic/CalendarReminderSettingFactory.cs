/*
 * Factory for reminder settings. It adds nothing to the shared and calculated-parameter steps of
 * its bases and only supplies a CalendarReminderSetting that uses the factory's value calculator.
 */
using SelroLia.DOCs.Model.Scheduler.Entities;
using SelroLia.DOCs.Model.Scheduler.Xml;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
	internal class CalendarReminderSettingFactory : CalendarSettingFactoryWithParametersBase
	{
		public CalendarReminderSettingFactory(ICalculateParameterValue parameterValueCalculator)
			: base(parameterValueCalculator)
		{
		}

		protected override CalendarCategorySettingBase CreateEntity()
		{
			return new CalendarReminderSetting(ParameterValueCalculator);
		}
	}
}
