/*
 * Base for named properties whose value is held as DynamicData. Value wraps the data on write and
 * unwraps it on read, returning null while no data is set.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Data;

	/// <summary>
	/// Represents abstract type property
	/// </summary>
	public abstract class Property
	{
		/// <summary>
		/// Name of the property.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public string Name { get; set; } = string.Empty;

		public Property(string name)
		{
			Name = name;
		}

		public object Value
		{
			get { return DataValue?.GetWrappedValue(); }
			set { DataValue = DynamicData.Create(value); }
		}

		public DynamicData DataValue { get; set; }

		/// <summary>
		/// Formats the property as "Name: Value", for example "Length: 5".
		/// </summary>
		public override string ToString()
		{
			return $"{Name}: {Value}";
		}
	}
}
