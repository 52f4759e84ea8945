/*
 * Describes an item of the product structure that is selected in CAD: its GUID, a hierarchy link
 * GUID, its name and its denotation.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto
{
	/// <summary>
	/// Элемент сборки: объект структуры изделия, выбираемый в CAD.
	/// </summary>
	[DataContract]
	public class AssemblyItemDto
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid Guid { get; set; }

		/// <summary>
		/// Guid.Empty is left out of the message and reads back as Guid.Empty.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual Guid HierarchyLink { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Name { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string Denotation { get; set; }
	}
}
