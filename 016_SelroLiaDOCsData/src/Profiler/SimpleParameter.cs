/*
 * Describes one parameter by numeric id, Guid, field name and caption, plus a group id; members at
 * their default values, such as a zero GroupID or an empty Guid, are left out when serialized.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Data.Profiler
{
	[DataContract]
	public class SimpleParameter
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual System.Int32 Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual System.Guid Guid { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual System.String FieldName { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual System.String Caption { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual System.Int32 GroupID { get; set; }
	}
}
