/*
 * Import settings for one reference, keyed by a Guid that must be given at construction. The
 * settings list what to import for that reference: group properties, classes, parameters, links,
 * dialog groups, parameter groups and a scheme. Events, handlers, views, signature types and
 * accesses are picked by Guid alone. Each member is left out of the serialized form when it is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ImportDataReferenceSettings
	{
		public ImportDataReferenceSettings(Guid referenceGuid)
		{
			ReferenceGuid = referenceGuid;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid ReferenceGuid { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual ParameterGroupProperties[] Properties { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual ImportClassSettings[] Classes { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual ImportParameterSettings[] Parameters { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual ImportLinkSettings[] Links { get; set; }

		/// <summary>
		/// Holds nested settings of the same type, so one reference's settings can contain whole
		/// settings trees for its object lists.
		/// </summary>
		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual ImportDataReferenceSettings[] ObjectLists { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual ImportDialogGroupSettings[] DialogGroups { get; set; }

		/// <summary>
		/// The Guid collections below pick items by identity only; unlike the arrays above, they
		/// carry no per-item properties.
		/// </summary>
		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual IReadOnlyCollection<Guid> Events { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual IReadOnlyCollection<Guid> EventHandlers { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual IReadOnlyCollection<Guid> Views { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		public virtual IReadOnlyCollection<Guid> SignatureTypes { get; set; }

		[DataMember(Order = 12, EmitDefaultValue = false)]
		public virtual IReadOnlyCollection<Guid> Accesses { get; set; }

		[DataMember(Order = 13, EmitDefaultValue = false)]
		public virtual ImportParameterGroupSettings[] ParameterGroups { get; set; }

		[DataMember(Order = 14, EmitDefaultValue = false)]
		public virtual ImportSchemeSettings Scheme { get; set; }
	}
}
