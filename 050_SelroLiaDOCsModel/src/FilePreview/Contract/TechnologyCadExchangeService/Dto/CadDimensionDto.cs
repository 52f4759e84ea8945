/*
 * A dimension adds a nominal value, upper and lower deviations, a tolerance and text to the
 * CadObjectDto header. Its KnownType lets a CadMeasureDto travel where a CadDimensionDto is
 * declared.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto
{
	/// <summary>
	/// Размер.
	/// </summary>
	[DataContract]
	[KnownType(typeof(CadMeasureDto))]
	public class CadDimensionDto : CadObjectDto
	{
		[DataMember(Order = 20, EmitDefaultValue = false)]
		public virtual double Nominal { get; set; }

		/// <summary>
		/// A zero deviation is omitted and reads back as 0.
		/// </summary>
		[DataMember(Order = 21, EmitDefaultValue = false)]
		public virtual double DeviationHigh { get; set; }

		[DataMember(Order = 22, EmitDefaultValue = false)]
		public virtual double DeviationLow { get; set; }

		[DataMember(Order = 23, EmitDefaultValue = false)]
		public virtual string Tolerance { get; set; }

		[DataMember(Order = 24, EmitDefaultValue = false)]
		public virtual string TextValue { get; set; }
	}
}
