/*
 * Import settings for one parameter group, keyed by the Guid given at construction, with the
 * properties to apply.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class ImportParameterGroupSettings
	{
		public ImportParameterGroupSettings(Guid guid)
		{
			Guid = guid;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid Guid { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual ParameterGroupProperties[] Properties { get; set; }
	}
}
