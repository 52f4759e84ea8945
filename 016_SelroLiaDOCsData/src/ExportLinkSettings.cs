/*
 * Export settings for one link, keyed by int id, with the parameter group properties to include;
 * the id is set at construction.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	[DataContract]
	public class ExportLinkSettings
	{
		public ExportLinkSettings(int id)
		{
			Id = id;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual ParameterGroupProperties[] Properties { get; set; }
	}
}
