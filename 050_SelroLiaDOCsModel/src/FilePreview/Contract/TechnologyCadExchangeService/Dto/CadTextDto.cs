using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto
{
	/// <summary>
	/// Текст.
	/// </summary>
	[DataContract]
	public class CadTextDto : CadObjectDto
	{
		[DataMember(Order = 20, EmitDefaultValue = false)]
		public virtual string Text { get; set; }

		/// <summary>
		/// Таблица текста: XML набора данных со схемой.
		/// </summary>
		[DataMember(Order = 21, EmitDefaultValue = false)]
		public virtual string Table { get; set; }
	}
}
