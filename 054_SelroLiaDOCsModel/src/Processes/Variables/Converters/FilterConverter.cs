using System.ComponentModel;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	/// <summary>
	/// Converts a variable's value of a filter (<see cref="FilterType"/>) to and from its stored text.
	/// </summary>
	internal sealed class FilterConverter : StoredFormTypeConverter<FilterType>
	{
		private FilterConverter()
		{
		}

		public static FilterConverter Instance { get; } = new FilterConverter();

		protected override TypeConverter StoredFormConverter => Serialization.FilterConverter.Instance;
	}
}
