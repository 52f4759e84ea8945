/*
 * Carries a set of serializable settings: project and product ids, a modification string, design
 * and version numbers with flags saying whether to apply each, an optional date, group and context
 * ids, a list of loading structure variants, and nested product option flags. It has no behavior
 * of its own. Every member uses EmitDefaultValue = false, so zero, false and null values are left
 * out of the serialized form and come back as defaults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ApplicabilitySettingsData
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int ProjectID { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int ProductID { get; set; }
		
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string ModificationString { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual bool ApplyProductDesignNumber { get; set; }
		
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual bool ApplyProductVersionNumber { get; set; }
		
		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual int DesignNumber { get; set; }
		
		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual int VersionNumber { get; set; }
		
		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual DateTime? FilterDate { get; set; }
		
		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual int ApplicabilityGroupType { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual List<int> LoadingStructureVariants { get; set; }

		/// <summary>
		/// Unlike the plain int ids, this one is nullable, so its default is null; an explicit 0 is
		/// still written out and can be told apart from an unset value.
		/// </summary>
		[DataMember(Order = 11, EmitDefaultValue = false)]
		public virtual int? DesignContextID { get; set; }

		[DataMember(Order = 12, EmitDefaultValue = false)]
		public virtual int ReferenceGroupID { get; set; }

		[DataMember(Order = 13, EmitDefaultValue = false)]
		public virtual int HierarchyGroupID { get; set; }

		/// <summary>
		/// Two levels of string keys lead to a bool, such as an outer group name mapping to several
		/// named on/off options.
		/// </summary>
		[DataMember(Order = 14, EmitDefaultValue = false)]
		public virtual Dictionary<string, Dictionary<string, bool>> ProductOptionData { get; set; }

	}
}
