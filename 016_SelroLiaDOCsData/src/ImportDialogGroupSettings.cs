/*
 * Import counterpart of the dialog group settings, keyed by Guid instead of int id, with its
 * dialog pages also given as Guids.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	[DataContract]
	public class ImportDialogGroupSettings
	{
		public ImportDialogGroupSettings(Guid guid)
		{
			Guid = guid;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid Guid { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual IReadOnlyCollection<Guid> DialogPages { get; set; }
	}
}
