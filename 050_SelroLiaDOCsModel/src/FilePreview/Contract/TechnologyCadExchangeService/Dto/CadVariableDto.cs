/*
 * A variable of a CAD document: its name, comment and expression, three flags, and both a real and
 * a text value member.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto
{
	/// <summary>
	/// Переменная документа CAD.
	/// </summary>
	[DataContract]
	public class CadVariableDto
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Name { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Comment { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Expression { get; set; }

		/// <summary>
		/// Flags that are false are omitted and read back as false.
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual bool IsExternal { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual bool IsHidden { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual bool IsText { get; set; }

		/// <summary>
		/// A real value of 0 is omitted and reads back as 0.
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual double RealValue { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual string TextValue { get; set; }
	}
}
