/*
 * A measurement is a CadDimensionDto plus a unit and a full-text flag, at orders 40 and 41, above
 * every order its bases use.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto
{
	/// <summary>
	/// Измерение: размер с единицей измерения.
	/// </summary>
	[DataContract]
	public class CadMeasureDto : CadDimensionDto
	{
		[DataMember(Order = 40, EmitDefaultValue = false)]
		public virtual string Unit { get; set; }

		[DataMember(Order = 41, EmitDefaultValue = false)]
		public virtual bool ShowFullText { get; set; }
	}
}
