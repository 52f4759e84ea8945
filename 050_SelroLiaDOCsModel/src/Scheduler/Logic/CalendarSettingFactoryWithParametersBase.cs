using SelroLia.DOCs.Model.Scheduler.Xml;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
	/// <summary>
	/// Adds the calculated start, end, header, comment and all-day values, deserialized from the
	/// stored settings XML.
	/// </summary>
	internal abstract class CalendarSettingFactoryWithParametersBase : CalendarSettingFactoryBase
	{
		protected CalendarSettingFactoryWithParametersBase(ICalculateParameterValue parameterValueCalculator)
		{
			ParameterValueCalculator = parameterValueCalculator;
		}

		public ICalculateParameterValue ParameterValueCalculator { get; }

		public override CalendarCategorySettingBase Create(CalendarSettingDescription description, ServerConnection connection)
		{
			// The cast requires every derived factory's CreateEntity to return a
			// CalendarCategorySettingsWithParameters.
			var entity = (CalendarCategorySettingsWithParameters)base.Create(description, connection);

			// Server-dependent values are calculated while deserializing, so each call needs a
			// live connection.
			entity.StartTimeCalculatedParameter = Configuration.XmlSerializerManager
				.Deserialize<CalculationInfo>(description.StartTimeSettings, connection, calculateServerDependentValues: true);
			entity.EndTimeCalculatedParameter = Configuration.XmlSerializerManager
				.Deserialize<CalculationInfo>(description.EndTimeSettings, connection, calculateServerDependentValues: true);
			entity.HeaderCalculatedParameter = Configuration.XmlSerializerManager
				.Deserialize<CalculationInfo>(description.HeaderSettings, connection, calculateServerDependentValues: true);
			entity.DescriptionCalculatedParameter = Configuration.XmlSerializerManager
				.Deserialize<CalculationInfo>(description.CommentSettings, connection, calculateServerDependentValues: true);
			entity.AllDayCalculatedParameter = Configuration.XmlSerializerManager
				.Deserialize<CalculationInfo>(description.AllDaySettings, connection, calculateServerDependentValues: true);

			return entity;
		}
	}
}
