using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto
{
	/// <summary>
	/// Элементы структуры чертежа.
	/// </summary>
	[DataContract]
	public class CadStructureDto
	{
	}
}
