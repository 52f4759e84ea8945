using System.ComponentModel;
using SelroLia.DOCs.Model.Access;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	/// <summary>
	/// Converts a variable's value of an access group (<see cref="AccessGroup"/>) to and from its stored text.
	/// </summary>
	internal sealed class AccessGroupConverter : StoredFormTypeConverter<AccessGroup>
	{
		private AccessGroupConverter()
		{
		}

		public static AccessGroupConverter Instance { get; } = new AccessGroupConverter();

		protected override TypeConverter StoredFormConverter => Serialization.AccessGroupConverter.Instance;
	}
}
