/*
 * Export settings for one parameter, keyed by int id, with the parameter properties to include;
 * the id is set at construction.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	[DataContract]
	public class ExportParameterSettings
	{
		public ExportParameterSettings(int id)
		{
			Id = id;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual ParameterProperties[] Properties { get; set; }
	}
}
