using System.ComponentModel;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	/// <summary>
	/// Converts a variable's value of a dynamic type (<see cref="DynamicType"/>) to and from its stored text.
	/// </summary>
	internal sealed class DynamicTypeConverter : StoredFormTypeConverter<DynamicType>
	{
		private DynamicTypeConverter()
		{
		}

		public static DynamicTypeConverter Instance { get; } = new DynamicTypeConverter();

		protected override TypeConverter StoredFormConverter => Serialization.DynamicTypeConverter.Instance;
	}
}
