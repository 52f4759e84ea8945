/*
 * Second step of setting creation for the kinds that have parameters. After the shared fields are
 * copied, it deserializes the five calculation settings for start, end, header, comment and
 * all-day from the description's XML strings. It keeps the value calculator that subclasses pass
 * to the settings they create.
 */
using SelroLia.DOCs.Model.Scheduler.Xml;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
	internal abstract class CalendarSettingFactoryWithParametersBase : CalendarSettingFactoryBase
	{
		protected CalendarSettingFactoryWithParametersBase(ICalculateParameterValue parameterValueCalculator)
		{
			ParameterValueCalculator = parameterValueCalculator;
		}

		public ICalculateParameterValue ParameterValueCalculator { get; }

		public override CalendarCategorySettingBase Create(CalendarSettingDescription description, ServerConnection connection)
		{
			// The cast needs CreateEntity in every subclass to return a
			// CalendarCategorySettingsWithParameters.
			var entity = (CalendarCategorySettingsWithParameters)base.Create(description, connection);

			// Each setting is read with the connection, which resolves the values it names.
			entity.StartTimeCalculatedParameter = Configuration.XmlSerializerManager
				.Deserialize<CalculationInfo>(description.StartTimeSettings, connection);
			entity.EndTimeCalculatedParameter = Configuration.XmlSerializerManager
				.Deserialize<CalculationInfo>(description.EndTimeSettings, connection);
			entity.HeaderCalculatedParameter = Configuration.XmlSerializerManager
				.Deserialize<CalculationInfo>(description.HeaderSettings, connection);
			// The comment settings fill the property named DescriptionCalculatedParameter.
			entity.DescriptionCalculatedParameter = Configuration.XmlSerializerManager
				.Deserialize<CalculationInfo>(description.CommentSettings, connection);
			entity.AllDayCalculatedParameter = Configuration.XmlSerializerManager
				.Deserialize<CalculationInfo>(description.AllDaySettings, connection);

			return entity;
		}
	}
}
