/*
 * One named property of a CAD object: a description, a type code, a measure unit and a value. The
 * value travels as a string whatever DataType says.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto
{
	/// <summary>
	/// Свойство объекта документа CAD.
	/// </summary>
	[DataContract]
	public class CadObjectPropertyDto
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Name { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Description { get; set; }

		/// <summary>
		/// Тип значения (значение CADObjectPropertiesTypes).
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual int DataType { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string MeasureUnit { get; set; }

		/// <summary>
		/// Only null is left out: an empty string is still sent, so "no value" and "empty value"
		/// stay distinct.
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual string Value { get; set; }
	}
}
