/*
 * Export settings for one parameter group, keyed by int id, with the properties to include; the id
 * is set at construction.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	[DataContract]
	public class ExportParameterGroupSettings
	{
		public ExportParameterGroupSettings(int id)
		{
			Id = id;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual ParameterGroupProperties[] Properties { get; set; }
	}
}
