/*
 * The common header for objects read from a CAD document. Its subtypes for area, roughness, text,
 * dimension, measure and fragment are all listed as KnownType, so lists and results typed as
 * CadObjectDto can carry them. Header members use orders 1 to 9, and the subtypes start at 20.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto
{
	/// <summary>
	/// Объект документа CAD: заголовок (идентификатор, имена, тип) и свойства.
	/// </summary>
	[DataContract]
	[KnownType(typeof(CadAreaDto))]
	[KnownType(typeof(CadRoughnessDto))]
	[KnownType(typeof(CadTextDto))]
	[KnownType(typeof(CadDimensionDto))]
	[KnownType(typeof(CadMeasureDto))]
	[KnownType(typeof(CadFragmentDto))]
	public class CadObjectDto
	{
		/// <summary>
		/// An ObjectId of 0 is not sent and reads back as 0.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual ulong ObjectId { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string DocumentFileName { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string DisplayName { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string ObjectName { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual string SearchString { get; set; }

		/// <summary>
		/// Тип объекта (значение CADObjectTypes).
		/// </summary>
		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual int SubType { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual bool HasTable { get; set; }

		/// <summary>
		/// False is omitted, so a hidden object arrives with no Visible element.
		/// </summary>
		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual bool Visible { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual CadObjectPropertyDto[] Properties { get; set; }
	}
}
