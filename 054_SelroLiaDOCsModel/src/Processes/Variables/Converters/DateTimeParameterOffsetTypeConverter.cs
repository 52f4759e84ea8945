using System.ComponentModel;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	/// <summary>
	/// Converts a variable's value of a duration (<see cref="DateTimeParameterOffset"/>) to and from its stored text.
	/// </summary>
	internal sealed class DateTimeParameterOffsetTypeConverter : StoredFormTypeConverter<DateTimeParameterOffset>
	{
		private DateTimeParameterOffsetTypeConverter()
		{
		}

		public static DateTimeParameterOffsetTypeConverter Instance { get; } = new DateTimeParameterOffsetTypeConverter();

		protected override TypeConverter StoredFormConverter => Serialization.DateTimeParameterOffsetTypeConverter.Instance;
	}
}
