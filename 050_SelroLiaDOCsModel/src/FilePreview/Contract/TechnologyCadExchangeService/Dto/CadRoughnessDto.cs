/*
 * A surface roughness object: the CadObjectDto header plus parameter type, maximum or nominal,
 * minimum, deviation and basic length at orders 20 to 24.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto
{
	/// <summary>
	/// Шероховатость.
	/// </summary>
	[DataContract]
	public class CadRoughnessDto : CadObjectDto
	{
		/// <summary>
		/// All roughness values are strings, so numbers keep the text form they are sent in.
		/// </summary>
		[DataMember(Order = 20, EmitDefaultValue = false)]
		public virtual string RoughnessHeightParameterType { get; set; }

		[DataMember(Order = 21, EmitDefaultValue = false)]
		public virtual string MaximumOrNominal { get; set; }

		[DataMember(Order = 22, EmitDefaultValue = false)]
		public virtual string Minimum { get; set; }

		[DataMember(Order = 23, EmitDefaultValue = false)]
		public virtual string Deviation { get; set; }

		[DataMember(Order = 24, EmitDefaultValue = false)]
		public virtual string BasicLength { get; set; }
	}
}
