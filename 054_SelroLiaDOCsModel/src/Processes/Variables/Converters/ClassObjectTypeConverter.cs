using System.ComponentModel;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	/// <summary>
	/// Converts a variable's value of a class (<see cref="ClassObject"/>) to and from its stored text.
	/// </summary>
	internal sealed class ClassObjectTypeConverter : StoredFormTypeConverter<ClassObject>
	{
		private ClassObjectTypeConverter()
		{
		}

		public static ClassObjectTypeConverter Instance { get; } = new ClassObjectTypeConverter();

		protected override TypeConverter StoredFormConverter => Serialization.ClassObjectTypeConverter.Instance;
	}
}
