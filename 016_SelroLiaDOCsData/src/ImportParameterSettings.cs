/*
 * Import settings for one parameter, keyed by the parameter Guid given at construction, with the
 * parameter properties to apply.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class ImportParameterSettings
	{
		public ImportParameterSettings(Guid parameterGuid)
		{
			ParameterGuid = parameterGuid;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid ParameterGuid { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual ParameterProperties[] Properties { get; set; }
	}
}
