/*
 * Carries the inputs for loading settings as one data contract: term groups for selection,
 * configuration and revisions, a source group and object ids, a values table, a structure type and
 * an optional activity date. Every member omits its default value when serialized, so zero ids,
 * false flags and null references are absent from the output.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Search
{
	[DataContract]
	public class LoadSettingsFilter
	{
		#region Свойства
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual TermGroup Terms { get; set; }

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual int SourceGroupId { get; set; }

		/// <summary>
		/// A null list is omitted, but an empty list is still serialized.
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual List<int> SourceObjects { get; set; }

		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual TermGroup ConfigurationSettingsTerms { get; set; }

		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual TermGroup SelectRevisionsTermGroup { get; set; }

		[DataMember( Order = 6, EmitDefaultValue = false )]
		public virtual DynamicDataTable ValuesTable { get; set; }

		[DataMember( Order = 7, EmitDefaultValue = false )]
		public virtual int StructureTypeId { get; set; }

		[DataMember( Order = 8, EmitDefaultValue = false )]
		public virtual bool UseInstanceConfigurationTerms { get; set; }

		[DataMember( Order = 9, EmitDefaultValue = false )]
		public virtual DateTime? ActivityDate { get; set; }

		[DataMember( Order = 10, EmitDefaultValue = false )]
		public virtual ApplicabilitySettingsData ApplicabilitySettingsData { get; set; }
		#endregion
	}
}
