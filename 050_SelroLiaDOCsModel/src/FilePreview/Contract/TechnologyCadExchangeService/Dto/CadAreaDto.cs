/*
 * An area object: the CadObjectDto header and properties, then perimeter and area at orders 20 and
 * 21, each omitted when it is zero.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto
{
	/// <summary>
	/// Площадь.
	/// </summary>
	[DataContract]
	public class CadAreaDto : CadObjectDto
	{
		[DataMember(Order = 20, EmitDefaultValue = false)]
		public virtual double Perimeter { get; set; }

		[DataMember(Order = 21, EmitDefaultValue = false)]
		public virtual double Area { get; set; }
	}
}
