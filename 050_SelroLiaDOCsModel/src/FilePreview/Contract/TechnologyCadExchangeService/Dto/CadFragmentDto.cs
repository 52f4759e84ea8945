/*
 * A fragment object: the CadObjectDto header plus the fragment's GUID, which is left out of the
 * message when it is Guid.Empty.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto
{
	/// <summary>
	/// Фрагмент.
	/// </summary>
	[DataContract]
	public class CadFragmentDto : CadObjectDto
	{
		[DataMember(Order = 20, EmitDefaultValue = false)]
		public virtual Guid Guid { get; set; }
	}
}
